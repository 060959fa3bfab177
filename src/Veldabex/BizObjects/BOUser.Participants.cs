using System.Linq;
using Dapper;

namespace Veldabex.BizObjects
{
    public partial class BOUser : Veldabex.BizObjects.DataAccess.IApiUserData
    {
        public static System.Collections.Generic.List<Veldabex.Web.ViewModel.DTO.UserViewData> SelectParticipants(System.Guid mandator_id, System.Guid eduOffer_id, string fullNameFilter, System.Nullable<bool> onlineFilter, string sortColumnName, System.Nullable<bool> isAscending, int pageIndex, int recordsPerPage, int pageUserId, string sessionId)
        {
            // The name filter is split into two patterns, sent as fullName1 and fullName2.
            System.Tuple<string, string> tuple = Veldabex.DataAccess.DbUtil.SplitSeachPattern(fullNameFilter, true);
            var para = new Dapper.DynamicParameters(new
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
                using (var conn = Veldabex.DataAccess.Database.CreateConnection())
                {
                    conn.Open();
                    // ToList runs the projection while the connection is still open. A row counts
                    // as online only when isOnline equals 1. The encrypted id is tied to
                    // sessionId, and IsVisitor is true for every row except the viewing user.
                    return conn.Query("sp_GetParticipants", para, commandTimeout: Veldabex.DataAccess.Database.CommandTimeout, commandType: System.Data.CommandType.StoredProcedure).Select<dynamic, Veldabex.Web.ViewModel.DTO.UserViewData>(x => new Veldabex.Web.ViewModel.DTO.UserViewData() { Id = x.user_id, FullName = string.IsNullOrEmpty(x.fullName) ? string.Empty : x.fullName.ToString(), Email = string.IsNullOrEmpty(x.eMail) ? string.Empty : x.eMail.ToString(), IsOnline = x.isOnline == 1, EncryptedId = Veldabex.BizObjects.BOUtil.GetEncryptedId(x.user_id, sessionId), IsVisitor = pageUserId != x.user_id }).ToList();
                }
            }
            catch (System.Exception exc)
            {
                BOUser.log.Error("BOUser.SelectParticipants can not be executed. See message below:\n" + exc.Message);
            }
            // On any failure the error is only logged and null is returned, not an empty list, so
            // callers must check for null.
            return null;
        }
    }
}
