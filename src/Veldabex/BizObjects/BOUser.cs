/*
 * Looks up, creates and updates user records for a mandator through stored procedures, using two
 * data access styles: DbAccess returning DataSet rows for the lookups, and Dapper over a Database
 * connection for the API methods. Get reads a user, its numbered custom attributes and two
 * contacts from successive result sets into an ApiUser. Put and Post run sp_PutUser or sp_PostUser
 * inside a read-committed TransactionScope. On the same open connection they then write both
 * contacts, the custom attributes as extended properties and, for new users, the default
 * organisation unit assignment, and they complete the scope only if every step succeeds.
 * Stored-procedure return values become HTTP status codes and messages, Get, Put and Post turn
 * exceptions into failed Results, and each DbAccess lookup closes its connection in a finally
 * block.
 */
using Microsoft.CSharp.RuntimeBinder;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.API;
using Veldabex.Core.Enums;
using Veldabex.Core.Security.Roles;
using Veldabex.Core.Utils;
using Veldabex.DataAccess;
using Veldabex.RuntimeManagement;
using Dapper;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Transactions;
using System.Web;
using System.Web.Routing;
using Veldabex.BizObjects.Model.AdminTool;
using WELRODOR.Utils;
using WBT.Security;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Security;
using System.Security.Policy;

namespace Veldabex.BizObjects
{
    [ComVisible(true)]
    public partial class BOUser : IApiUserData
    {
        #region Private fields
        /// <summary>
        /// Shared by every method here for error and warning output; failures in Get, Put and Post
        /// are logged here before a failed Result is returned.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOUser));
        /// <summary>
        /// Optional delegator that the logon-based Select writes a trace line to only when it is
        /// non-null; nothing in this class assigns it.
        /// </summary>
        private static ILoggingDelegator logging = null;
        private static readonly IEqualityComparer<UserModel> UserViewComparerInstance = new UserModelEqualityComparer();
        private static readonly IEqualityComparer<BOUser.ContactData> ContactDataComparerInstance = new ContactDataEqualityComparer();
        private static readonly IEqualityComparer<BOUser.GDV.UserAttributes> UserAttributesComparerInstance = new UserAttributesEqualityComparer();
        /// <summary>
        /// Captures the digits at the end of a custom attribute column name, so "customAttribute12"
        /// yields "12", which Get parses into the attribute key.
        /// </summary>
        private static readonly Regex _trailingNumber = new Regex(@"\d+$", RegexOptions.Compiled);
        #endregion

        /// <summary>
        /// Compares users by all their data.
        /// </summary>
        public static IEqualityComparer<UserModel> UserViewComparer => UserViewComparerInstance;

        /// <summary>
        /// Compares contacts by all their data.
        /// </summary>
        public static IEqualityComparer<BOUser.ContactData> ContactDataComparer => ContactDataComparerInstance;

        /// <summary>
        /// Compares GDV user attributes by all their data.
        /// </summary>
        public static IEqualityComparer<BOUser.GDV.UserAttributes> UserAttributesComparer => UserAttributesComparerInstance;

        #region GDV related Methods
        public static DataRow Select(int userId)
        {
            // Passes a null mandator, so no @mandator_id parameter is sent and the row is not
            // narrowed by mandator.
            return Select(null, userId);
        }

        public static DataRow Select(Mandator mandator, int userId, bool includeDeleted = false)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@intUserCn", userId));

            // The mandator parameter is added only for a non-null mandator that passes this check;
            // otherwise the procedure gets no @mandator_id at all.
            if (mandator != null && !mandator.Equals(Guid.Empty))
            {
                parameters.Add(new SqlParameter("@mandator_id", mandator.Id));
            }

            if (includeDeleted)
            {
                parameters.Add(new SqlParameter("@includeDeleted", 1));
            }

            DbAccess da = new DbAccess();

            try
            {
                DataSet dst;

                // A non-zero result from GetDataSetRows is treated as failure and yields null, the
                // same answer as an unknown user.
                if (da.GetDataSetRows(out dst, "sp_GetUser", parameters) != 0)
                {
                    return null;
                }

                if (dst.Tables.Count == 0 || dst.Tables[0].Rows.Count == 0)
                {
                    return null;
                }

                return dst.Tables[0].Rows[0];
            }
            finally
            {
                if (da != null)
                {
                    da.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Unlike Select, the status returned by GetDataSetRows is not checked here, and the first
        /// table is read directly; no rows gives null.
        /// </summary>
        public static DataRow SelectByID(int userId)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@user_id", userId));

            DbAccess da = new DbAccess();

            try
            {
                DataSet dst;
                da.GetDataSetRows(out dst, "sp_GetRequiredUserDataById", parameters);
                return dst.Tables[0].Rows.Count > 0 ? dst.Tables[0].Rows[0] : null;
            }
            finally
            {
                da.CloseConnection();
            }
            
        }

        /// <summary>
        /// Builds an ApiUser from three result sets of sp_GetUserById, read in a fixed order: the
        /// user with custom attributes, then the business contact, then the personal contact.
        /// </summary>
        public Result<ApiUser> Get(int userId, Guid queryingMandatorId)
        {
            try
            {
                using (var db = Database.CreateConnection())
                {
                    db.Open();

                    // QueryMultiple result grids can only be read in order, so the three Read
                    // calls below must keep the sequence the procedure returns them in.
                    var data = db.QueryMultiple("sp_GetUserById", new { userId, queryingMandatorId }, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);

                    // Dapper splits each row at the column "customAttribute1": columns before it
                    // map to ApiUser, and that column and every one after it go into the dynamic
                    // object handled in the lambda.
                    var apiUser = data.Read<ApiUser, dynamic, ApiUser>((user, customAttributes) =>
                    {

                        if (customAttributes != null)
                        {
                            // Turns the dynamic row into name/value pairs; a name without trailing
                            // digits leaves the match empty, so int.Parse throws and the outer
                            // catch returns the "Exception" failure.
                            foreach (var customAttribute in new RouteValueDictionary(customAttributes).ToList())
                            {
                                var value = customAttribute.Value as string;
                                // Null, empty and non-string values are skipped, so only filled
                                // attributes reach CustomAttributes; for example customAttribute3
                                // = "north" becomes key 3 with value "north".
                                if (!String.IsNullOrEmpty(value))
                                    user.CustomAttributes.Add(int.Parse(_trailingNumber.Match(customAttribute.Key).Value), value);
                            }
                        }

                        return user;
                    }, "customAttribute1", true).SingleOrDefault();

                    // SingleOrDefault gives null when no user row comes back and throws on more
                    // than one, which the generic catch reports as "Exception"; the contact grids
                    // are not read on this path.
                    if (apiUser == null)
                    {
                        return Result.Fail<ApiUser>("User not found.");
                    }

                    // Each contact set is expected to hold at most one row; an empty set leaves
                    // the contact null.
                    apiUser.BusinessContact = data.Read<ApiUserContact>().SingleOrDefault();
                    apiUser.PersonalContact = data.Read<ApiUserContact>().SingleOrDefault();

                    return Result.Ok(apiUser);
                }
            }
            catch (SqlException ex)
            {
                log.Error("DB call in Get failed", ex);
                return Result.Fail<ApiUser>("SqlException");
            }
            catch (Exception ex)
            {
                log.Error("DB call in Get failed", ex);
                return Result.Fail<ApiUser>("Exception");
            }
        }

        public Result<HttpStatusCode> Put(ApiUser user, int executingUserId)
        {
            try
            {
                var executingUser = AppUser.Get(executingUserId);
                // Read committed is set explicitly because a TransactionScope defaults to
                // serializable.
                var options = new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted };
                HttpStatusCode statusCode;

                using (var ts = new TransactionScope(TransactionScopeOption.Required, options))
                {
                    using (var db = Database.CreateConnection())
                    {
                        db.Open();
                        // A null password is sent as null rather than being passed through
                        // Cryptor.OneWayEncription, so a PUT can omit it; any other value is
                        // always sent through it.
                        var parameters = new DynamicParameters(new
                        {
                            intUserCn = user.UserId,
                            StrLogon = user.Logon,
                            StrLastName = user.LastName,
                            StrFirstName = user.FirstName,
                            IntLanguage_cn = user.LanguageId,
                            IntSecurity_cn = user.SecurityId,
                            StrPassWord = user.Password == null ? null : Cryptor.OneWayEncription(user.Password),
                            IntViewDoorpage = user.ViewDoorpage,
                            StrTitle = user.Title,
                            StrDivision = user.Division,
                            StrOffice = user.Office,
                            StrCompanyAD = user.CompanyAD,
                            StrBusinessUnit = user.BusinessUnit,
                            BlkBlocked = user.Blocked,
                            blkRemindAppointment = user.RemindAppointment,
                            IntRemindAppointmentBefore = user.RemindAppointmentBefore,
                            blkRemindForumAsap = user.RemindForumASAP,
                            blkRemindForumDaily = user.RemindForumDaily,
                            blkRemindNews = user.RemindNews,
                            blkRemindDataExchangeAsap = user.RemindDataExchangeASAP,
                            blkRemindDataExchangeDaily = user.RemindDataExchangeDaily,
                            DateAccountExpiresOn = user.AccountExpiresOn,
                            IntGender = user.Gender,
                            DateBirthday = user.Birthday,
                            StrEmployeeId = user.EmployeeId,
                            StrRegisterNumber = user.RegisterNumber,
                            StrSsoId = user.SsoId,
                            IntRegionId = user.Region,
                            IntUserStatus_cn = user.UserStatus,
                            UserStatusStart = user.UserStatusStart,
                            ExecutingUserId = executingUserId
                        });

                        // @ExecutionStatusCode carries the HTTP-style outcome, while @ReturnValue
                        // is the procedure's return code; both can be read only after Execute has
                        // finished.
                        parameters.Add("@ExecutionStatusCode", dbType: DbType.Int32, direction: ParameterDirection.Output);
                        parameters.Add("@ReturnValue", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);

                        db.Execute("sp_PutUser", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);

                        var returnValue = parameters.Get<int>("@ReturnValue");
                        statusCode = (HttpStatusCode)parameters.Get<int>("@ExecutionStatusCode");

                        // Only a zero return code leads to the follow-up writes; any other code
                        // returns from inside the scope without Complete, so the transaction rolls
                        // back when the scope is disposed.
                        if (returnValue == 0)
                        {
                            UpdateContact(user.BusinessContact, ApiUserContactType.Business, user.UserId, executingUserId, db, "PUT");
                            UpdateContact(user.PersonalContact, ApiUserContactType.Personal, user.UserId, executingUserId, db, "PUT");
                            // Custom attribute keys are turned into extended property names, so
                            // key 7 is stored as "customAttribute7", the same naming Get splits on
                            // when reading.
                            SaveExtendedUserProperty(user.UserId, user.CustomAttributes.ToDictionary(kvp => String.Format("customAttribute{0}", kvp.Key), kvp => kvp.Value), executingUser.MandantId, db);

                            // Only a newly created user is placed in the executing user's default
                            // organisation unit as an employee; an update leaves the existing
                            // assignments alone.
                            if (statusCode == HttpStatusCode.Created)
                            {
                                BOOrganisationUnits.AssignUser2OrganisationUnits(userId: user.UserId,
                                    assignments: new Dictionary<Guid, OrganisationUnitPosition> { { executingUser.Mandator.DefaultOrganisationUnit, OrganisationUnitPosition.Employee } },
                                    connection: db);
                            }

                            // Complete is reached only after the procedure, both contacts, the
                            // extended properties and any organisation unit assignment succeed; an
                            // exception from any of them skips it and rolls everything back.
                            ts.Complete();
                        }
                        else
                        {
                            log.ErrorFormat("Non-zero return value: {0}", returnValue);

                            if (statusCode == HttpStatusCode.Conflict)
                            {
                                return Result.Fail(HttpStatusCode.Conflict, "User already exists");
                            }
                            else if (statusCode == HttpStatusCode.Gone)
                            {
                                return Result.Fail(HttpStatusCode.Gone, "Previously deleted user cannot be recreated");
                            }
                            else if (statusCode == HttpStatusCode.PreconditionFailed)
                            {
                                // A failed precondition is returned to the caller as Conflict, and
                                // the return code picks the message: for example status 412 with
                                // return value -3 gives Conflict "registernumber already exists",
                                // and any code other than -2, -3 or -4 gives the generic attribute
                                // message.
                                return returnValue == -2 ? Result.Fail(HttpStatusCode.Conflict, "employeeId already exists") :
                                    returnValue == -3 ? Result.Fail(HttpStatusCode.Conflict, "registernumber already exists") :
                                    returnValue == -4 ? Result.Fail(HttpStatusCode.Conflict, "ssoId already exists") :
                                    Result.Fail(HttpStatusCode.Conflict, "User attribute already exists");
                            }
                            else
                            {
                                return Result.Fail(HttpStatusCode.InternalServerError, "DB call failed with non-zero return value");
                            }
                        }
                    }
                }

                // Action logging happens after the scope has been disposed, so it runs only once
                // the transaction has committed and is not part of it.
                if (statusCode == HttpStatusCode.Created)
                {
                    executingUser.LogAction(EnumAction.ActNewUser, "Created user via PUT");
                }
                else if (statusCode == HttpStatusCode.OK)
                {
                    executingUser.LogAction(EnumAction.ActEditUser, "Modified user via PUT");
                }
                else
                {
                    log.WarnFormat("Unexpected HttpStatusCode {0} returned after DB PUT call.", statusCode);
                }

                return Result.Ok(statusCode);
            }
            catch (SqlException ex)
            {
                log.Error("DB call in Put failed", ex);
                return Result.Fail(HttpStatusCode.InternalServerError, "SqlException");
            }
            catch (Exception ex)
            {
                log.Error("DB call in Put failed", ex);
                return Result.Fail(HttpStatusCode.InternalServerError, "Exception");
            }
        }

        public Result<Tuple<HttpStatusCode, int>> Post(ApiUser user, int executingUserId)
        {
            try
            {
                var executingUser = AppUser.Get(executingUserId);
                var options = new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted };

                using (var ts = new TransactionScope(TransactionScopeOption.Required, options))
                {
                    using (var db = Database.CreateConnection())
                    {
                        db.Open();

                        // Unlike Put, the password is always passed to Cryptor.OneWayEncription,
                        // with no null check.
                        var parameters = new DynamicParameters(new
                        {
                            StrLogon = user.Logon,
                            StrLastName = user.LastName,
                            StrFirstName = user.FirstName,
                            IntLanguage_cn = user.LanguageId,
                            IntSecurity_cn = user.SecurityId,
                            StrPassWord = Cryptor.OneWayEncription(user.Password),
                            IntViewDoorpage = user.ViewDoorpage,
                            StrTitle = user.Title,
                            StrDivision = user.Division,
                            StrOffice = user.Office,
                            StrCompanyAD = user.CompanyAD,
                            StrBusinessUnit = user.BusinessUnit,
                            BlkBlocked = user.Blocked,
                            blkRemindAppointment = user.RemindAppointment,
                            IntRemindAppointmentBefore = user.RemindAppointmentBefore,
                            blkRemindForumAsap = user.RemindForumASAP,
                            blkRemindForumDaily = user.RemindForumDaily,
                            blkRemindNews = user.RemindNews,
                            blkRemindDataExchangeAsap = user.RemindDataExchangeASAP,
                            blkRemindDataExchangeDaily = user.RemindDataExchangeDaily,
                            DateAccountExpiresOn = user.AccountExpiresOn,
                            IntGender = user.Gender,
                            DateBirthday = user.Birthday,
                            StrEmployeeId = user.EmployeeId,
                            StrRegisterNumber = user.RegisterNumber,
                            StrSsoId = user.SsoId,
                            IntRegionId = user.Region,
                            IntUserStatus_cn = user.UserStatus,
                            UserStatusStart = user.UserStatusStart,
                            ExecutingUserId = executingUserId
                        });

                        // @CreatedUserId is an output parameter filled by the procedure; Post has
                        // no @ExecutionStatusCode, so the outcome depends on @ReturnValue alone.
                        parameters.Add("@CreatedUserId", dbType: DbType.Int32, direction: ParameterDirection.Output);
                        parameters.Add("@ReturnValue", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);

                        db.Execute("sp_PostUser", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);

                        var returnValue = parameters.Get<int>("@ReturnValue");

                        // The created id is stored on the ApiUser before the return code is
                        // checked, because the contacts and properties below are keyed by it and
                        // the default branch of the failure switch reads it.
                        user.UserId = parameters.Get<int>("@CreatedUserId");

                        if (returnValue == 0)
                        {
                            UpdateContact(user.BusinessContact, ApiUserContactType.Business, user.UserId, executingUserId, db, "POST");
                            UpdateContact(user.PersonalContact, ApiUserContactType.Personal, user.UserId, executingUserId, db, "POST");
                            SaveExtendedUserProperty(user.UserId, user.CustomAttributes.ToDictionary(kvp => String.Format("customAttribute{0}", kvp.Key), kvp => kvp.Value), executingUser.MandantId, db);

                            // Unlike Put, every successful POST assigns the user to the executing
                            // user's default organisation unit, since the user is always new here.
                            BOOrganisationUnits.AssignUser2OrganisationUnits(userId: user.UserId,
                                assignments: new Dictionary<Guid, OrganisationUnitPosition> { { executingUser.Mandator.DefaultOrganisationUnit, OrganisationUnitPosition.Employee } },
                                connection: db);

                            // Returning from any failure case skips Complete, so the scope rolls
                            // back whatever the procedure wrote.
                            ts.Complete();
                        }
                        else
                        {
                            log.ErrorFormat("Non-zero return value: {0}", returnValue);

                            // Return codes -1 to -4 map to Conflict with a specific message; for
                            // any other code, a created id of 0 gives InternalServerError and a
                            // non-zero id gives Conflict "User already exists".
                            switch (returnValue)
                            {
                                case -1:
                                    {
                                        return Result.Fail(new Tuple<HttpStatusCode, int>(HttpStatusCode.Conflict, 0), "User already exists");
                                    }
                                case -2:
                                    {
                                        return Result.Fail(new Tuple<HttpStatusCode, int>(HttpStatusCode.Conflict, 0), "employeeId already exists");
                                    }

                                case -3:
                                    {
                                        return Result.Fail(new Tuple<HttpStatusCode, int>(HttpStatusCode.Conflict, 0), "registernumber already exists");
                                    }

                                case -4:
                                    {
                                        return Result.Fail(new Tuple<HttpStatusCode, int>(HttpStatusCode.Conflict, 0), "ssoId already exists");
                                    }

                                default:
                                    {
                                        if (user.UserId == 0)
                                        {
                                            return Result.Fail(new Tuple<HttpStatusCode, int>(HttpStatusCode.InternalServerError, 0), "DB call failed with non-zero return value");
                                        }

                                        return Result.Fail(new Tuple<HttpStatusCode, int>(HttpStatusCode.Conflict, 0), "User already exists");
                                    }
                            }
                        }
                    }
                }

                // Reached only after the scope has committed; a failure returns earlier, so no
                // action is logged for it.
                executingUser.LogAction(EnumAction.ActNewUser, "Created user via POST");

                return Result.Ok(new Tuple<HttpStatusCode, int>(HttpStatusCode.Created, user.UserId));
            }
            catch (SqlException ex)
            {
                log.Error("DB call in Post failed", ex);
                return Result.Fail(new Tuple<HttpStatusCode, int>(HttpStatusCode.InternalServerError, 0), "SqlException");
            }
            catch (Exception ex)
            {
                log.Error("DB call in Post failed", ex);
                return Result.Fail(new Tuple<HttpStatusCode, int>(HttpStatusCode.InternalServerError, 0), "Exception");
            }
        }

        /// <summary>
        /// Writes one contact through sp_UpdateUsersContact on the caller's connection and throws
        /// on a non-zero return code, which aborts the surrounding transaction in Put or Post;
        /// action only labels the exception message.
        /// </summary>
        private void UpdateContact(ApiUserContact contact, ApiUserContactType contactType, int contactUserId, int executingUserId, IDbConnection connection, string action)
        {
            var parameters = MapContactToDynamicParams(contact, contactType, contactUserId, executingUserId);

            connection.Execute("sp_UpdateUsersContact", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);

            var returnValue = parameters.Get<int>("@ReturnValue");

            // Throwing instead of returning lets the caller's catch turn a contact failure into a
            // 500 Result, while the undisposed-but-uncompleted scope rolls back the user write.
            if (returnValue != 0)
            {
                throw new Exception($"Invalid return code {returnValue} when calling '{action}' for {contactType} contact.");
            }
        }

        private DynamicParameters MapContactToDynamicParams(ApiUserContact contact, ApiUserContactType contactType, int userId, int executingUserId)
        {
            // A missing contact is replaced with an empty one, so the procedure is still called,
            // with every address, phone and email field null.
            if (contact == null)
            {
                contact = new ApiUserContact { ContactType = contactType, UserId = userId };
            }

            var param = new DynamicParameters(new
            {
                userId = userId,
                ContactType = (int)contactType,
                Country = contact.Country,
                ZipCode = contact.ZipCode,
                Town = contact.Town,
                StreetName = contact.StreetName,
                StreetNumber = contact.StreetNumber,
                Phone = contact.Phone,
                Mobile = contact.Mobile,
                Email = contact.Email,
                LockBox = contact.LockBox,
                ExecutingUserId = executingUserId,
            });

            param.Add("@ReturnValue", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);

            return param;
        }

        /// <summary>
        /// Returns the first result table for the given ids, possibly with no rows, and null only
        /// when no table comes back.
        /// </summary>
        public static DataTable SelectByIDs(List<int> userIds)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(DbUtil.Param("@user_ids", userIds));

            DbAccess da = new DbAccess();

            try
            {
                DataSet dst;
                da.GetDataSetRows(out dst, "sp_GetRequiredUsersDataByIds", parameters);
                // An empty first table is returned as is, unlike SelectWithFunction, which returns
                // null for zero rows.
                return dst.Tables.Count > 0 ? dst.Tables[0] : null;
            }
            finally
            {
                da.CloseConnection();
            }
        }


        /// <summary>
        /// Finds the mandator's users holding any of the given functions, passing the function
        /// names as strings and an optional user filter; returns null when no rows match.
        /// </summary>
        public static DataTable SelectWithFunction(Guid mandator_id, string userFilter, List<Function> functions)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@mandator_id", mandator_id));

            if (!string.IsNullOrEmpty(userFilter))
            {
                parameters.Add(new SqlParameter("@userFilter", userFilter));
            }

            List<string> functionarr = new List<string>();

            // Each Function is sent by its ToString name; a null list throws here, before any
            // database call.
            foreach (Function fn in functions)
            {
                functionarr.Add(fn.ToString());
            }

            parameters.Add(DbUtil.Param("@functions", functionarr));

            DbAccess da = new DbAccess();

            try
            {
                DataSet dst;
                da.GetDataSetRows(out dst, "sp_GetUsersWithFunction", parameters);
                return dst.Tables[0].Rows.Count > 0 ? dst.Tables[0] : null;
            }
            finally
            {
                da.CloseConnection();
            }
        }

        // adds {user_name} to your string if user_name can be determined from the user id
        public static string GetUserName(int userID, Guid mandator_id)
        {
            // With the format "{0}", the result is just the user's full name, or an empty string
            // when the user is unknown or belongs to another mandator.
            return StringWithUserName("{0}", userID, mandator_id);
        }

        /// <summary>
        /// Puts the full name of the mandator's user into format as {0}; an unknown user gives an
        /// empty name.
        /// </summary>
        public static string StringWithUserName(string format, int userId, Guid mandatorId)
        {
            var user = AppUser.Get(userId);
            // The format may only use placeholder {0}, because a single argument is passed and
            // string.Format throws FormatException for a higher index.
            return string.Format(format, user != null && user.MandantId == mandatorId ? user.Name : string.Empty);
        }

        /// <summary>
        /// Stores a user's extended properties by name, replacing earlier values, on the
        /// caller's connection.
        /// </summary>
        private static void SaveExtendedUserProperty(int userId, Dictionary<string, string> properties, Guid mandatorId, IDbConnection connection)
        {
            // Dapper runs this batch once for each dictionary entry, deleting the row with that
            // name and then inserting the new value; an empty dictionary issues no command, and
            // names not in the dictionary are left untouched.
            connection.Execute("DELETE FROM tblUserExtendedProperties WHERE user_id = @userId AND mandator_id = @mandatorId AND name = @name; " +
                "INSERT INTO tblUserExtendedProperties (user_id, mandator_id, name, value) VALUES (@userId, @mandatorId, @name, @value)",
                properties.Select(p => new { userId, mandatorId, name = p.Key, value = p.Value }), commandTimeout: Database.CommandTimeout);
        }

        /// <summary>
        /// Returns the id in the first column of the first row, or -1 when the call reports a
        /// non-zero status, returns no rows, or throws anything.
        /// </summary>
        public static int GetUserIdByName(Guid mandatorId, string fullname)
        {
            DbAccess da = new DbAccess();

            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@mandator_id", mandatorId));
            parameters.Add(new SqlParameter("@fullname", fullname));

            try
            {
                DataSet dst;
                if (da.GetDataSetRows(out dst, "sp_GetUserIdByName", parameters) != 0)
                {
                    return -1;
                }

                if (dst.Tables.Count == 0 || dst.Tables[0].Rows.Count == 0)
                {
                    return -1;
                }

                return Convert.ToInt32(dst.Tables[0].Rows[0][0]);
            }
            catch
            {
                // Every exception is swallowed and reported as -1, so callers cannot tell a
                // database error from a name that is not found.
                return -1;
            }
            finally
            {
                da.CloseConnection();
            }
        }

        public static DataRow Select(string logon, Guid mandator_id)
        {
            return Select(logon, mandator_id, false, Guid.Empty);
        }

        /// <summary>
        /// Reads user data by logon through sp_GetUserData and can ask the procedure to create the
        /// user under newUsermandator_id; returns the first row or null.
        /// </summary>
        public static DataRow Select(string logon, Guid mandator_id, bool createIfNotExists, Guid newUsermandator_id)
        {
            // Trace output goes only to the optional delegator, never to log.
            if (logging != null)
            {
                logging.Log(Severity.Info, $"logon='{logon}', mandator_id='{mandator_id}', createIfNotExists={createIfNotExists}, newUsermandator_id='{newUsermandator_id}'\r\n\r\n");
            }

            List<SqlParameter> parameters = new List<SqlParameter>();
            // The logon is trimmed before the lookup, so a null logon throws
            // NullReferenceException here.
            parameters.Add(new SqlParameter("@logon", logon.Trim()));

            ///
            /// Behandlung von Nullable-mandator_id
            ///
            parameters.Add(
                mandator_id.Equals(Guid.Empty) ?
                    new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) :
                    new SqlParameter("@mandator_id", mandator_id)
            );

            parameters.Add(new SqlParameter("@createifnotexists", createIfNotExists ? 1 : 0));

            ///
            /// Behandlung von Nullable-newUsermandator_id
            ///
            parameters.Add(
                newUsermandator_id.Equals(Guid.Empty) ?
                    new SqlParameter("@newUsermandator_id", DBNull.Value) :
                    new SqlParameter("@newUsermandator_id", newUsermandator_id)
            );

            parameters.Add(new SqlParameter("@intOutput", 0));

            DbAccess db = new DbAccess();
            try
            {
                DataSet dst;
                db.GetDataSetRows(out dst, "sp_GetUserData", parameters);

                // A null DataSet, no tables and an empty first table all give null.
                if (dst != null && dst.Tables.Count > 0 && dst.Tables[0].Rows.Count > 0)
                {
                    return dst.Tables[0].Rows[0];
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the intUserCn of the first row for the login within the mandator, or null when
        /// nothing is found; includeScriptuser is sent as 1 or 0.
        /// </summary>
        public static int? GetUserIdFromUsername(string login, Guid mandator_id, bool includeScriptuser = false)
        {
            int? retval = null;
            DbAccess da = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@login", login));
            parameters.Add(new SqlParameter("@mandator_id", mandator_id));
            parameters.Add(new SqlParameter("@includeScriptUser", includeScriptuser ? 1 : 0));

            try
            {
                DataSet dst = da.GetDataSetRows("sp_GetUserIdFromUserName", parameters);
                if (dst != null && dst.Tables.Count > 0 && dst.Tables[0].Rows.Count > 0)
                {
                    // The direct cast requires intUserCn to be a non-null int column; any other
                    // type or DBNull throws InvalidCastException.
                    retval = (int)dst.Tables[0].Rows[0]["intUserCn"];
                }
            }
            finally
            {
                da.CloseConnection();
            }

            return retval;
        }

        public static int? GetAutoScriptUser(Guid mandator_id)
        {
            // Script users are excluded by default, so this lookup sets includeScriptuser to true
            // to find the mandator's "AUTO_SCRIPT_USER" account.
            return GetUserIdFromUsername("AUTO_SCRIPT_USER", mandator_id, true);
        }

        // for backwards compatibility
        public static int GetUserId(string logon, Guid mandator_id)
        {
            // A missing user comes back as 0 rather than null, so callers of this method must
            // treat 0 as not found.
            return GetUserIdFromUsername(logon, mandator_id).GetValueOrDefault();
        }
        #endregion
    }
}
