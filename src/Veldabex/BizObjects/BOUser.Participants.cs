/*
 * Loads one page of participants for a mandator and education offer through a stored procedure,
 * and maps each row into a view object with an encrypted id and a visitor flag; errors are logged
 * and yield null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Veldabex.BizObjects.DataAccess;
using Veldabex.DataAccess;
using Veldabex.Web.ViewModel.DTO;

namespace Veldabex.BizObjects
{
    public partial class BOUser : IApiUserData
    {
        public static List<UserViewData> SelectParticipants(Guid mandator_id, Guid eduOffer_id, string fullNameFilter, bool? onlineFilter, string sortColumnName, bool? isAscending, int pageIndex, int recordsPerPage, int pageUserId, string sessionId)
        {
            // Splits the name filter into two search patterns, which are sent as fullName1 and
            // fullName2.
            Tuple<string, string> tuple = DbUtil.SplitSeachPattern(fullNameFilter, true);
            var para = new DynamicParameters(new
            {
                mandator_id = mandator_id,
                eduOffer_id = eduOffer_id,
                sortColumnName = sortColumnName,
                isAscending = isAscending,
                onlineFilter = onlineFilter,
                fullName1 = tuple.Item1,
                fullName2 = tuple.Item2,
                pageIndex = pageIndex,
                recordsPerPage = recordsPerPage
            });
            try
            {
                using (var conn = Database.CreateConnection())
                {
                    conn.Open();
                    // A null or empty name or email becomes an empty string; isOnline counts as
                    // online only when it equals 1, and IsVisitor is true for every row except the
                    // page user's own id.
                    return conn.Query("sp_GetParticipants", para, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).Select<dynamic, UserViewData>(x => new UserViewData() { Id = x.user_id, FullName = string.IsNullOrEmpty(x.fullName) ? string.Empty : x.fullName.ToString(), Email = string.IsNullOrEmpty(x.eMail) ? string.Empty : x.eMail.ToString(), IsOnline = x.isOnline == 1, EncryptedId = BOUtil.GetEncryptedId(x.user_id, sessionId), IsVisitor = pageUserId != x.user_id }).ToList();
                }
            }
            catch (Exception exc)
            {
                log.Error("BOUser.SelectParticipants can not be executed. See message below:\n" + exc.Message);
            }
            // Reached only after an exception, so callers must handle null rather than an empty
            // list.
            return null;
        }
    }
}
