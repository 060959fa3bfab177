using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Import;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.Common.Utilities;
using Veldabex.Core.Enums;
using Veldabex.Core.Localization;
using Veldabex.DataAccess;
using Veldabex.Utilities;
using WELRODOR.Utils;

namespace Veldabex.BizObjects {
    /// <summary>
    /// Business Object, um Benutzer zu erstellen, bearbeiten, löschen
    /// </summary>
    public partial class BOUser : IApiUserData {
        [Serializable]
        public partial class ContactData : ImportBaseClass {

            public enum Country {
                ABW,
                AFG,
                AGO,
                AIA,
                ALA,
                ALB,
                AND,
                ARE,
                ARG,
                ARM,
                ASM,
                ATG,
                AUS,
                AUT,
                AZE,
                BDI,
                BEL,
                BEN,
                BES,
                Sint,
                BFA,
                BGD,
                BGR,
                BHR,
                BHS,
                BIH,
                BLM,
                BLR,
                BLZ,
                BMU,
                BOL,
                BRA,
                BRB,
                BRN,
                BTN,
                BWA,
                CAF,
                CAN,
                CHE,
                CHL,
                CHN,
                CIV,
                CMR,
                COD,
                COG,
                COK,
                COL,
                COM,
                CPV,
                CRI,
                CUB,
                CUW,
                CYM,
                CYP,
                CZE,
                D,
                DJI,
                DMA,
                DNK,
                DOM,
                DZA,
                ECU,
                EGY,
                ERI,
                ESH,
                ESP,
                EST,
                ETH,
                FIN,
                FJI,
                FLK,
                FRA,
                FRO,
                FSM,
                GAB,
                GBR,
                GEO,
                GGY,
                GHA,
                GIB,
                GIN,
                GLP,
                GMB,
                GNB,
                GNQ,
                GRC,
                GRD,
                GRL,
                GTM,
                GUF,
                GUM,
                GUY,
                HKG,
                HND,
                HRV,
                HTI,
                HUN,
                IDN,
                IMN,
                IND,
                IRL,
                IRN,
                IRQ,
                ISL,
                ISR,
                ITA,
                JAM,
                JEY,
                JOR,
                JPN,
                KAZ,
                KEN,
                KGZ,
                KHM,
                KIR,
                KNA,
                KOR,
                KWT,
                CSV,
                GDV,
                LAO,
                LBN,
                LBR,
                LBY,
                LCA,
                LIE,
                LKA,
                LSO,
                LTU,
                LUX,
                LVA,
                MAC,
                MAF,
                MAR,
                MCO,
                MDA,
                MDG,
                MDV,
                MEX,
                MHL,
                MKD,
                MLI,
                MLT,
                MMR,
                MNE,
                MNG,
                MNP,
                MOZ,
                MRT,
                MSR,
                MTQ,
                MUS,
                MWI,
                MYS,
                MYT,
                NAM,
                NCL,
                NER,
                NFK,
                NGA,
                NIC,
                NIU,
                NLD,
                NOR,
                NPL,
                NRU,
                NZL,
                OMN,
                PAK,
                PAN,
                PCN,
                PER,
                PHL,
                PLW,
                PNG,
                POL,
                PRI,
                PRK,
                PRT,
                PRY,
                PSE,
                PYF,
                QAT,
                REU,
                ROU,
                RUS,
                RWA,
                SAU,
                SDN,
                SEN,
                SGP,
                SHN,
                SJM,
                SLB,
                SLE,
                SLV,
                SMR,
                SOM,
                SPM,
                SRB,
                SSD,
                STP,
                SUR,
                SVK,
                SVN,
                SWE,
                SWZ,
                SXM,
                SYC,
                SYR,
                TCA,
                TCD,
                TGO,
                THA,
                TJK,
                TKL,
                TKM,
                TLS,
                TON,
                TTO,
                TUN,
                TUR,
                TUV,
                TZA,
                UGA,
                UKR,
                URY,
                USA,
                UZB,
                VAT,
                VCT,
                VEN,
                VGB,
                VIR,
                VNM,
                VUT,
                WLF,
                WSM,
                YEM,
                ZAF,
                ZMB,
                ZWE
            }

            public enum EnumContactFields {
                country = 1, zipcode, town, street, number, phone, mobile, email, lockbox
            }
        }

        public class GDV {

            /// <summary>
            /// Retrieve a list of users for the GDV process
            /// </summary>
            /// <param name="mandator"></param>
            /// <param name="qualificationId"></param>
            /// <param name="modified"></param>
            /// <param name="maxRecords"></param>
            /// <returns>User DataTable</returns>
            public static DataTable GetGdvUsers(Mandator mandator, Guid qualificationId, DateTime? modified, int maxRecords, bool onlyUsersWithScore) {
                List<SqlParameter> lstPars = new List<SqlParameter>();
                lstPars.Add(new SqlParameter("@mandator_id", mandator.Id));
                lstPars.Add(new SqlParameter("@qualification_id", qualificationId));
                lstPars.Add(new SqlParameter("@onlyUsersWithScore", onlyUsersWithScore ? 1 : 0));
                if (modified.HasValue) {
                    lstPars.Add(new SqlParameter("@modified", modified.Value));
                }
                else {
                    lstPars.Add(new SqlParameter("@modified", DBNull.Value));
                }
                lstPars.Add(new SqlParameter("@maxRecords", maxRecords));
                DbAccess da = new DbAccess();
                try {
                    DataSet ds;
                    da.GetDataSetRows(out ds, "sp_ExchangerDataUsersForGdV", lstPars);
                    if (ds != null && ds.Tables != null && ds.Tables.Count > 0) {
                        return ds.Tables[0];
                    }
                    else {
                        return null;
                    }
                }
                finally {
                    // DbAccess-Object wieder schliessen
                    da.CloseConnection();
                }
            }


            /// <summary>
            /// Aufruf der SqlProcedure, in der alle User, welche eine Registernummer haben, sich für den aktuellen Mandanten und an übergebenen 
            /// GDV-Lehrgang angemeldet haben, zu erhalten, die Anzahl ist dabei begrenzt
            /// </summary>
            /// <param name="mandator">Mandant, für den die Liste berechnet werden soll</param>
            /// <param name="qualificationId">Id der Qualifikation</param>
            /// <param name="maxRecords">Anzahl der zu erhaltenden Datensätze</param>
            /// <returns>Table aller User</returns>
            public static DataTable GetUsersWithVVID(Mandator mandator, Guid qualificationId, int maxRecords) {
                List<SqlParameter> lstPars = new List<SqlParameter>();
                lstPars.Add(new SqlParameter("@mandator_id", mandator.Id));
                lstPars.Add(new SqlParameter("@qualification_id", qualificationId));
                lstPars.Add(new SqlParameter("@maxRecords", maxRecords));

                DbAccess da = new DbAccess();
                try {
                    DataSet ds = null;
                    da.GetDataSetRows(out ds, "sp_GetUsersWithRegisterNumber", lstPars);
                    if (ds != null && ds.Tables.Count > 0) {
                        return ds.Tables[0];
                    }
                    else {
                        return null;
                    }
                }
                finally {
                    // DbAccess-Object wieder schliessen
                    da.CloseConnection();
                }
            }

            [Serializable]
            public class UserAttributes : ImportBaseClass {

                private int _userId;
                private bool _transmitionFlag;
                private bool _protectionFlag;
                private bool _mailNotification;
                private bool _isTpService;
                private string _agentStatusCodeKey = string.Empty;
                private bool _isTpBasis;
                private bool _isBDL;

                private Guid _mandator_id = Guid.Empty;
                private bool _hasIddInitialQualification;

                public UserAttributes() { }
                public UserAttributes(Guid mandator_id, int user_id) {
                    _userId = user_id;
                    _mandator_id = mandator_id;
#if DEBUG
                    if (HttpContext.Current != null && _userId == 0) {
                        throw new Exception(LocaleManager.GetString("debug_could-not-get-data-for-gdv_user-not-found"));
                    }
#endif
                    HasChanged = false;
                }

                public UserAttributes(Guid mandator_id, int user_id, SqlConnection connection,
                    SqlTransaction transaction) : this(mandator_id, user_id) //first call c'tor
                {
                    base.Connection = connection;
                    base.Transaction = transaction;
                }

                public bool HasChanged { get; set; }
                public int UserId { get => _userId; set { if (_userId != value) { _userId = value; HasChanged = true; } } }
                public bool DataTransmission { get => _transmitionFlag; set { if (_transmitionFlag != value) { _transmitionFlag = value; HasChanged = true; } } }
                public bool DataProtection { get => _protectionFlag; set => _protectionFlag = value; }
                public bool MailNotification { get => _mailNotification; set { if (_mailNotification != value) { _mailNotification = value; HasChanged = true; } } }
                public bool TPService { get => _isTpService; set { if (_isTpService != value) { HasChanged = true; _isTpService = value; } } }
                public bool TPBasis { get => _isTpBasis; set { if (_isTpBasis != value) { _isTpBasis = value; HasChanged = true; } } }
                public bool BDL { get => _isBDL; set { if (_isBDL != value) { _isBDL = value; HasChanged = true; } } }
                public string AgentStatusCodeKey { get => _agentStatusCodeKey; set { if (_agentStatusCodeKey != value) { _agentStatusCodeKey = value; HasChanged = true; } } }
                public bool HasIddInitialQualification { get => _hasIddInitialQualification;
                    set {
                        if(_hasIddInitialQualification != value) {
                            _hasIddInitialQualification = value;
                            HasChanged = true;
                        }
                    }
                }
                public enum EnumUserAttributes {
                    DataTransmission = 1,
                    DataProtection,
                    MailNotification,
                    TPService = 5,
                    AgentStatusCodeKey,
                    TPBasis = 8,
                    BDL,
                    IddInitialQualification
                }

                public void LoadDataFromDatabase() {
                    if (_userId > 0) {
                        DataRow dataUserGDVAttributes = GetGdvUserAttributes(_mandator_id, _userId);
                        if (dataUserGDVAttributes != null) {
                            if (dataUserGDVAttributes["isDataTransmission"] != DBNull.Value)
                                _transmitionFlag = CommonHelper.GetBool(dataUserGDVAttributes["isDataTransmission"]);
                            if (dataUserGDVAttributes["isDataProtection"] != DBNull.Value)
                                _protectionFlag = CommonHelper.GetBool(dataUserGDVAttributes["isDataProtection"]);
                            if (dataUserGDVAttributes["emailNotification"] != DBNull.Value)
                                _mailNotification = CommonHelper.GetBool(dataUserGDVAttributes["emailNotification"]);
                            if (dataUserGDVAttributes["isTpService"] != DBNull.Value)
                                _isTpService = CommonHelper.GetBool(dataUserGDVAttributes["isTpService"]);
                            if (dataUserGDVAttributes["isTpBasis"] != DBNull.Value)
                                _isTpBasis = CommonHelper.GetBool(dataUserGDVAttributes["isTpBasis"]);
                            if (dataUserGDVAttributes["isBDL"] != DBNull.Value)
                                _isBDL = CommonHelper.GetBool(dataUserGDVAttributes["isBDL"]);
                            if (dataUserGDVAttributes["agentStatus"] != DBNull.Value) {
                                _agentStatusCodeKey = dataUserGDVAttributes["agentStatus"].ToString();
                            }
                            _hasIddInitialQualification = dataUserGDVAttributes.GetColumnValue<bool>("hasIddInitialQualification", false);
                            HasChanged = false;
                        }
                    }
                }

                public bool SaveDataToDatabase(AppUser currentUser) {                                      
                    int erg = -1;
                    DbAccess da;
                    if (Transaction != null && Connection != null) {
                        da = new DbAccess(Connection, Transaction);
                    }
                    else {
                        da = new DbAccess();
                    }
                    List<SqlParameter> lstPars = new List<SqlParameter>()
                    {
                        new SqlParameter("@user_id",_userId),
                        new SqlParameter("@isDataTransmission",_transmitionFlag),
                        new SqlParameter("@isDataProtection",_protectionFlag),
                        new SqlParameter("@emailNotification",_mailNotification),
                        new SqlParameter("@isTpService",_isTpService),
                        new SqlParameter("@isTpBasis",_isTpBasis),
                        new SqlParameter("@isBDL",_isBDL),
                        new SqlParameter("@hasIddInitialQualification", SqlDbType.Bit) {
                            //Null or False should be Equal, to don't save the True State every time this is handled it's fine
                            Value = _hasIddInitialQualification
                        }
                    };
                    if (currentUser != null) {
                        lstPars.Add(new SqlParameter("@modifiedBy_user_id", currentUser.UserId));
                    }
                    if (!string.IsNullOrEmpty(_agentStatusCodeKey)) {
                        lstPars.Add(new SqlParameter("@agentStatus", _agentStatusCodeKey));
                    }
                    try {
                        erg = da.Execute("sp_UpdateUserGDVAttributes", lstPars);
                    }
                    finally {
                        // DbAccess-Object wieder schliessen
                        da.CloseConnection();
                        HasChanged = false;
                    }
                    return erg == 0;
                }

                internal DataRow GetGdvUserAttributes(Guid mandator_id, int user_id) {
                    DataRow data = null;
                    List<SqlParameter> lstPars = new List<SqlParameter>()
                    {
                        new SqlParameter("@mandator_id",mandator_id),
                        new SqlParameter("@user_id",user_id)
                    };
                    DbAccess da;
                    if (Transaction != null && Connection != null) {
                        da = new DbAccess(Connection, Transaction);
                    }
                    else {
                        da = new DbAccess();
                    }
                    try {
                        DataSet ds = null;
                        da.GetDataSetRows(out ds, "sp_GetUserGDVAttributes", lstPars);
                        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) {
                            data = ds.Tables[0].Rows[0];
                        }
                    }
                    finally {
                        // DbAccess-Object wieder schliessen
                        da.CloseConnection();
                    }
                    return data;
                }
            }
        }

        public static class Columns
        {
            public static readonly string UserId = "intUserCn";
            public static readonly string LastName = "Nachname";
            public static readonly string FirstName = "Vorname";
            public static readonly string LanguageId = "Language_ID";
            public static readonly string Login = "descUserCn";
            public static readonly string Division = "division";
            public static readonly string Office = "office";
            public static readonly string OrgUnitTitle = "organisationUnitTitle";
            public static readonly string TargetGroups = "targetGroups";
            public static readonly string First2TargetGroups = "first2TargetGroups";
            public static readonly string AzureAdId = "azureAD_id";
            public static readonly string UserStatus = "userStatus";
            public static readonly string UserIdFK = "user_id";
            public static readonly string InstanceLink = "instanceLink";
        }

        private sealed class UserModelEqualityComparer : IEqualityComparer<UserModel>
        {
            public bool Equals(UserModel x, UserModel y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return ValueEquality.AreStringsEqual(x.FirstName, y.FirstName)
                    && ValueEquality.AreStringsEqual(x.LastName, y.LastName)
                    && ValueEquality.AreStringsEqual(x.Logon, y.Logon)
                    && ValueEquality.AreStringsEqual(x.Title, y.Title) 
                    && ValueEquality.AreStringsEqual(x.Password, y.Password) 
                    && ValueEquality.AreStringsEqual(x.InternalID, y.InternalID)
                    && ValueEquality.AreStringsEqual(x.ExternalID, y.ExternalID)
                    && ValueEquality.AreStringsEqual(x.SsoID, y.SsoID)
                    && ValueEquality.AreStringsEqual(x.Company, y.Company)
                    && ValueEquality.AreStringsEqual(x.Division, y.Division)
                    && ValueEquality.AreStringsEqual(x.Office, y.Office)
                    && ValueEquality.AreStringsEqual(x.Region, y.Region)
                    && x.Gender == y.Gender
                    && x.PasswordChanged == y.PasswordChanged
                    && x.ExpiresOn == y.ExpiresOn
                    && x.Blocked == y.Blocked
                    && x.Birthday.Equals(y.Birthday)
                    && x.Modified.Equals(y.Modified)
                    && ValueEquality.AreNullableIntsEqual(x.Id, y.Id)
                    && x.Role == y.Role
                    && ValueEquality.AreDictionariesEqual(x.OrganisationUnits, y.OrganisationUnits)
                    && ValueEquality.AreNullableIntsEqual(x.Language_Id, y.Language_Id)
                    && x.Mandator_Id.Equals(y.Mandator_Id)
                    && ValueEquality.AreNullableGuidsEqual(x.FirstTalnoniaSeminarID, y.FirstTalnoniaSeminarID)
                    && ValueEquality.AreNullableGuidsEqual(x.CurrentTalnoniaSeminarID, y.CurrentTalnoniaSeminarID)
                    && ValueEquality.AreDictionariesEqual(x.OrganisationRoles, y.OrganisationRoles)
                    && ContactDataComparer.Equals(x.BusinessContact, y.BusinessContact)
                    && ContactDataComparer.Equals(x.PrivateContact, y.PrivateContact)
                    && UserAttributesComparer.Equals(x.GDVAttributes, y.GDVAttributes)
                    && ValueEquality.AreArraysEqual(x.CustomAttributes, y.CustomAttributes, true)
                    && ValueEquality.AreListsEqual(x.AssignedTargetGroups, y.AssignedTargetGroups)
                    && ValueEquality.AreListsEqual(x.ManagerForTargetGroups, y.ManagerForTargetGroups)
                    && x.UserStatus == y.UserStatus
                    && ValueEquality.AreNullableDateTimesEqual(x.UserStatusStart, y.UserStatusStart)
                    && ValueEquality.AreDictionariesEqual(x.OrganisationUnits, y.OrganisationUnits)
                    && ValueEquality.AreNullableGuidsEqual(x.AzureId, y.AzureId)
                    && ValueEquality.AreStringsEqual(x.NetucateId, y.NetucateId)
                    && ValueEquality.AreNullableIntsEqual(x.ViteroId, y.ViteroId)
                    && ValueEquality.AreStringsEqual(x.GutberatenId, y.GutberatenId)
                    && x.HasImporterID == y.HasImporterID
                    && x.IsQualifiedTrainer == y.IsQualifiedTrainer
                    && ValueEquality.AreStringsEqual(x.TeamsLink, y.TeamsLink)
                    && ValueEquality.AreStringsEqual(x.InstanceLink, y.InstanceLink);
            }

            public int GetHashCode(UserModel obj)
            {
                return HashUtilities.CombineHashCodes(
                    HashUtilities.HashString(obj.FirstName),
                    HashUtilities.HashString(obj.LastName),
                    HashUtilities.HashString(obj.Logon),
                    HashUtilities.HashString(obj.Title),
                    HashUtilities.HashString(obj.Password),
                    HashUtilities.HashString(obj.InternalID),
                    HashUtilities.HashString(obj.ExternalID),
                    HashUtilities.HashString(obj.SsoID),
                    HashUtilities.HashString(obj.Company),
                    HashUtilities.HashString(obj.Division),
                    HashUtilities.HashString(obj.Office),
                    HashUtilities.HashString(obj.Region),
                    (int)obj.Gender,
                    obj.PasswordChanged.GetHashCode(),
                    obj.ExpiresOn.GetHashCode(),
                    obj.Blocked.GetHashCode(),
                    obj.Birthday.GetHashCode(),
                    obj.Modified.GetHashCode(),
                    obj.Id.GetValueOrDefault(),
                    (int)obj.Role,
                    obj.Language_Id.GetValueOrDefault(),
                    obj.Mandator_Id.GetHashCode(),
                    obj.FirstTalnoniaSeminarID.GetHashCode(),
                    obj.CurrentTalnoniaSeminarID.GetHashCode(),
                    HashUtilities.HashDictionaryValues(obj.OrganisationRoles),
                    HashUtilities.HashPossibleNull(obj.BusinessContact, ContactDataComparer),
                    HashUtilities.HashPossibleNull(obj.PrivateContact, ContactDataComparer),
                    HashUtilities.HashPossibleNull(obj.GDVAttributes, UserAttributesComparer),
                    HashUtilities.HashArrayValues(obj.CustomAttributes),
                    HashUtilities.HashEnumerableValues(obj.AssignedTargetGroups),
                    HashUtilities.HashEnumerableValues(obj.ManagerForTargetGroups),
                    obj.UserStatus.GetHashCode(),
                    obj.UserStatusStart.GetHashCode(),
                    HashUtilities.HashDictionaryValues(obj.OrganisationUnits),
                    obj.AzureId.GetHashCode(),
                    HashUtilities.HashString(obj.NetucateId),
                    obj.ViteroId.GetHashCode(),
                    HashUtilities.HashString(obj.GutberatenId),
                    obj.HasImporterID.GetHashCode(),
                    obj.IsQualifiedTrainer.GetHashCode(),
                    HashUtilities.HashString(obj.TeamsLink),
                    HashUtilities.HashString(obj.InstanceLink)
                    );
            }
        }

        private sealed class ContactDataEqualityComparer : IEqualityComparer<ContactData>
        {
            public bool Equals(ContactData x, ContactData y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return x.UserId == y.UserId
                    && x.Type == y.Type
                    && x.CountryValue == y.CountryValue
                    && ValueEquality.AreStringsEqual(x.ZipCode, y.ZipCode)
                    && ValueEquality.AreStringsEqual(x.Town, y.Town)
                    && ValueEquality.AreStringsEqual(x.Street, y.Street)
                    && ValueEquality.AreStringsEqual(x.Number, y.Number)
                    && ValueEquality.AreStringsEqual(x.LockBox, y.LockBox)
                    && ValueEquality.AreStringsEqual(x.Phone, y.Phone)
                    && ValueEquality.AreStringsEqual(x.Mobile, y.Mobile) 
                    && ValueEquality.AreStringsEqual(x.EMail, y.EMail);
            }

            public int GetHashCode(ContactData obj)
            {
                return HashUtilities.CombineHashCodes(
                    obj.UserId,
                    (int)obj.Type,
                    (int)obj.CountryValue.GetValueOrDefault(),
                    obj.ZipCode?.GetHashCode() ?? 0,
                    obj.Town?.GetHashCode() ?? 0,
                    obj.Street?.GetHashCode() ?? 0,
                    obj.Number?.GetHashCode() ?? 0,
                    obj.LockBox?.GetHashCode() ?? 0,
                    obj.Phone?.GetHashCode() ?? 0,
                    obj.Mobile?.GetHashCode() ?? 0,
                    obj.EMail?.GetHashCode() ?? 0
                );
            }
        }

        private sealed class UserAttributesEqualityComparer : IEqualityComparer<GDV.UserAttributes>
        {
            public bool Equals(GDV.UserAttributes x, GDV.UserAttributes y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return ValueEquality.AreStringsEqual(x.AgentStatusCodeKey, y.AgentStatusCodeKey) && x.BDL == y.BDL && x.DataProtection == y.DataProtection && x.DataTransmission == y.DataTransmission && x.MailNotification == y.MailNotification && x.TPBasis == y.TPBasis && x.TPService == y.TPService && x.UserId == y.UserId;
            }

            public int GetHashCode(GDV.UserAttributes obj)
            {
                return HashUtilities.CombineHashCodes(
                    obj.AgentStatusCodeKey.GetHashCode(),
                    obj.BDL.GetHashCode(),
                    obj.DataProtection.GetHashCode(),
                    obj.DataTransmission.GetHashCode(),
                    obj.MailNotification.GetHashCode(),
                    obj.TPBasis.GetHashCode(),
                    obj.TPService.GetHashCode(),
                    obj.UserId.GetHashCode()
                );
            }
        }
    }
}
