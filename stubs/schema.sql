-- Stand-in for the product's SQL Server database: the tables and columns that the jobs which
-- run here read and write, for PostgreSQL. stubs/setup-db.sh creates the database from it.

CREATE TABLE tblMandators (
    ID uuid PRIMARY KEY,
    name varchar(200) NOT NULL,
    deleted timestamp NULL,
    trainingsMultiMandator boolean NOT NULL DEFAULT false,
    itemAutoTagPattern varchar(200) NULL,
    defaultOrganisationUnit uuid NULL,
    defaultLanguageId int NOT NULL DEFAULT 1,
    educationCardDisplayHistoryOfLearningPrograms boolean NOT NULL DEFAULT false,
    educationCardDisplayHistoryOfTest boolean NOT NULL DEFAULT false,
    educationCardDisplayHistoryOfTrainings boolean NOT NULL DEFAULT false,
    educationCardDisplayHistoryOfDocuments boolean NOT NULL DEFAULT false,
    educationCardDisplayHistoryOfModules boolean NOT NULL DEFAULT false
);

CREATE TABLE tblMandatorQualificationItemTypes (
    mandator_id uuid NOT NULL REFERENCES tblMandators (ID),
    itemType_id int NOT NULL,
    PRIMARY KEY (mandator_id, itemType_id)
);

CREATE TABLE tblUsers (
    intUserCn serial PRIMARY KEY,
    descUserCn varchar(200) NOT NULL,
    Vorname varchar(200) NOT NULL DEFAULT '',
    Nachname varchar(200) NOT NULL DEFAULT '',
    mandator_id uuid NOT NULL REFERENCES tblMandators (ID),
    deleted timestamp NULL
);
