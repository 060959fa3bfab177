/*
 * Three static helpers read item permission and recertification gauge data from stored procedures.
 * Each opens and disposes its own connection, so they share no state and need no call order. Two
 * use Dapper with dynamic rows, and the training-title lookup uses DbAccess with a plain
 * SqlParameter list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using System.Web;

using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    public sealed partial class BOItems : DataAccess.IItemData
    {
        /// <summary>
        /// Maps each returned row's organisation unit id to its Right. A duplicate unit id makes
        /// ToDictionary throw.
        /// </summary>
        public static Result<Dictionary<Guid, Right>> GetAssignedItemOrganisationUnitsPermissions(Guid itemId, int? version = null, Guid? mandatorId = default(Guid?))
        {
            DynamicParameters dynamicParameters = new DynamicParameters(new { itemId, version, mandatorId });
            // The procedure's return code comes back through this parameter, read as
            // "@returnValue" below.
            dynamicParameters.Add("returnValue", null, DbType.Int32, ParameterDirection.ReturnValue);

            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                var result = connection.Query("sp_GetAssignedItemOrganisationUnitsPermissions", dynamicParameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure)
                    .ToDictionary(key => (Guid)CommonHelper.GetGuid(((dynamic)key).organisationUnit_id), val => (Right)(int)(((dynamic)val).permission));

                // This read works because ToDictionary has already consumed every row. SQL Server
                // fills return values only after the result set is fully read.
                if (dynamicParameters.Get<int>("@returnValue") == 1)
                {
                    return Result.Fail<Dictionary<Guid, Right>>($"No version info available for item {itemId} in version {version}");
                }
                return Result.Ok(result);
            }
        }
        /// <summary>
        /// Returns the first row of the first result table, or null when there are no tables or no
        /// rows.
        /// </summary>
        public static DataRow GetCurrentTrainingTitleGlobalRight(Guid itemId, AppUser appUser, Guid? itemMandatorId = null)
        {
            var parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@itemId", itemId));
            parameters.Add(new SqlParameter("@multiMandator", appUser.Mandator.TrainingsMultiMandator ? 1 : 0));
            parameters.Add(new SqlParameter("@userMandatorId", appUser.Mandator.Id));
            // @itemMandatorId is sent only when given, so otherwise the procedure's own default
            // for it applies.
            if (itemMandatorId.HasValue)
                parameters.Add(new SqlParameter("@itemMandatorId", itemMandatorId));

            using (var db = new DbAccess())
            {
                var ds = db.GetDataSetRows("sp_GetCurrentTrainingTitleGlobalRight", parameters);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    return ds.Tables[0].Rows[0];
            }

            return null;
        }
        public static List<(int state, int count)> GetRecertififcationDataForGauge(int userId)
        {
            AppUser appUser = AppUser.Get(userId, false);
            // The allowed certification types are sent below as a one-column "value" table
            // parameter of type dbo.typeIntList.
            List<CertificationType> allowedTypesList = BOExpiredItems.GetAllowedCertificationTypesForMandator(appUser.MandantId);

            DynamicParameters dynamicParameters = new DynamicParameters(new
            {
                UserId = userId,
                MandatorId = appUser.MandantId,
                expirationWindow = 6,
                typeIntList = DbUtil.ConvertToDataTable(allowedTypesList.Cast<int>(), "value").AsTableValuedParameter("dbo.typeIntList")
            });

            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                // ToList materializes every (expirationState, count) tuple before the using block
                // disposes the connection.
                return connection.Query("sp_GetRecertificationDataForGauge", dynamicParameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure)
                .Select<dynamic, (int state, int count)>(x => (x.expirationState, x.count)).ToList();
            }
        }
    }
}
