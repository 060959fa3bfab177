using System;
using Dapper;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Data access for users' permissions.
    /// </summary>
    public class DbAuthorizationData
    {
        /// <summary>
        /// Whether the user is an active user of the mandator.
        /// </summary>
        public bool IsUserOfMandator(int userId, Guid mandatorId)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM tblUsers WHERE intUserCn = @userId AND mandator_id = @mandatorId AND deleted IS NULL",
                    new { userId, mandatorId }, commandTimeout: Database.CommandTimeout) > 0;
            }
        }
    }
}
