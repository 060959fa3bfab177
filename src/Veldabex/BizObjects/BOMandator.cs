using System;
using System.Linq;
using Dapper;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Business object for mandators.
    /// </summary>
    public static class BOMandator
    {
        /// <summary>
        /// Loads a mandator with its qualification item types, null when there is none.
        /// </summary>
        public static Mandator GetMandator(Guid mandatorId)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                var mandator = connection.Query<Mandator>("SELECT * FROM tblMandators WHERE ID = @mandatorId", new { mandatorId }, commandTimeout: Database.CommandTimeout).FirstOrDefault();
                if (mandator != null)
                {
                    mandator.AvailableItemTypesForQualifications = connection.Query<ItemType>("SELECT itemType_id FROM tblMandatorQualificationItemTypes WHERE mandator_id = @mandatorId", new { mandatorId }, commandTimeout: Database.CommandTimeout).ToList();
                }

                return mandator;
            }
        }
    }
}
