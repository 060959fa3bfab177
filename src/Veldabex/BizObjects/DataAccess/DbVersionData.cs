using System;
using Dapper;
using log4net;
using Veldabex.Core;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Data access for versions of items and their content.
    /// </summary>
    public class DbVersionData
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DbVersionData));

        /// <summary>
        /// Deletes one version of a row: the row of the given table whose idColumn is id and
        /// whose version column is version.
        /// </summary>
        public static Result DeleteTempVersion(Guid id, int version, string table, string idColumn)
        {
            try
            {
                using (var connection = Database.CreateConnection())
                {
                    connection.Open();
                    connection.Execute($"DELETE FROM {table} WHERE {idColumn} = @id AND version = @version", new { id, version }, commandTimeout: Database.CommandTimeout);
                }

                return Result.Ok();
            }
            catch (Exception ex)
            {
                log.Error($"Failed to delete version {version} of {id} in {table}", ex);
                return Result.Fail(ex.Message);
            }
        }
    }
}
