using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using Dapper;

namespace Veldabex.DataAccess
{
    /// <summary>
    /// The product's database, reached through the connection string "Veldabex" of the
    /// configuration file and the ADO.NET provider that its providerName names.
    /// </summary>
    public static class Database
    {
        private const string ConnectionStringName = "Veldabex";

        private static ConnectionStringSettings Settings => ConfigurationManager.ConnectionStrings[ConnectionStringName];

        /// <summary>
        /// The connection string of the database.
        /// </summary>
        public static string SqlConnString => Settings.ConnectionString;

        /// <summary>
        /// The command timeout in seconds, ADO.NET's default.
        /// </summary>
        public static int CommandTimeout => 30;

        /// <summary>
        /// Creates a closed connection to the database.
        /// </summary>
        public static IDbConnection CreateConnection()
        {
            DbConnection connection = DbProviderFactories.GetFactory(Settings.ProviderName).CreateConnection();
            connection.ConnectionString = SqlConnString;
            return connection;
        }

        /// <summary>
        /// Returns the database server's current time.
        /// </summary>
        public static DateTime GetDatabaseTime()
        {
            using (var connection = CreateConnection())
            {
                connection.Open();
                return connection.ExecuteScalar<DateTime>("SELECT CURRENT_TIMESTAMP", commandTimeout: CommandTimeout);
            }
        }
    }
}
