/*
 * Reads the certification types a mandator allows from tblMandatorCertificationTypes, opening one
 * connection per call and turning each row's certificationType value into one CertificationType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Business object for expiring certifications.
    /// </summary>
    public static class BOExpiredItems
    {
        /// <summary>
        /// The certification types that the mandator allows.
        /// </summary>
        public static List<CertificationType> GetAllowedCertificationTypesForMandator(Guid mandatorId)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                // A mandator with no rows, or an unknown id, gives an empty list rather than null.
                return connection.Query<CertificationType>("SELECT certificationType FROM tblMandatorCertificationTypes WHERE mandator_id = @mandatorId", new { mandatorId }, commandTimeout: Database.CommandTimeout).ToList();
            }
        }
    }
}
