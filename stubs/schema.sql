-- Stand-in for the product's SQL Server database: PostgreSQL stands in for it for the tests and
-- the start command, with the tables and columns that the importer and the tested business
-- objects read and write. stubs/setup-db.sh creates the database from it.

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

CREATE TABLE tblItems (
    id uuid PRIMARY KEY,
    title varchar(400) NOT NULL,
    titleForLearners varchar(400) NULL,
    deleted timestamp NULL
);

CREATE TABLE tblThemes (
    id uuid PRIMARY KEY REFERENCES tblItems (id),
    mandator_id uuid NOT NULL REFERENCES tblMandators (ID),
    importPath varchar(400) NOT NULL,
    importedDate timestamp NOT NULL,
    manifestIdentifier varchar(400) NULL,
    href varchar(400) NULL,
    trackableHandling int NULL
);

CREATE TABLE tblDocuments (
    id uuid PRIMARY KEY REFERENCES tblItems (id),
    mandator_id uuid NOT NULL REFERENCES tblMandators (ID),
    href varchar(400) NOT NULL,
    folderName varchar(400) NOT NULL,
    weight int NULL,
    version int NOT NULL DEFAULT 0,
    importedDate timestamp NULL,
    importedBy_user_id int NULL
);

CREATE TABLE tblItemContents (
    item_id uuid NOT NULL REFERENCES tblItems (id),
    mandator_id uuid NOT NULL REFERENCES tblMandators (ID),
    version int NOT NULL,
    folder varchar(800) NOT NULL,
    created timestamp NOT NULL,
    createdBy_user_id int NOT NULL,
    PRIMARY KEY (item_id, version)
);
