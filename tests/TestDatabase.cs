/*
 * Test helpers that insert mandator and user rows, each opening and disposing its own connection
 * from Database.CreateConnection and running the SQL through Dapper.
 */
using System;
using Dapper;
using Veldabex.DataAccess;

namespace Tests
{
    /// <summary>
    /// Adds rows to the stand-in database that stubs/setup-db.sh creates.
    /// </summary>
    internal static class TestDatabase
    {
        public static void Execute(string sql, object parameters)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                connection.Execute(sql, parameters);
            }
        }

        public static Guid AddMandator(string name, string itemAutoTagPattern = null)
        {
            var id = Guid.NewGuid();
            // A null itemAutoTagPattern gives a mandator without a tag pattern.
            Execute("INSERT INTO tblMandators (ID, name, itemAutoTagPattern) VALUES (@id, @name, @itemAutoTagPattern)", new { id, name, itemAutoTagPattern });
            // The Guid is made here, so the caller has the id without reading it back.
            return id;
        }

        public static int AddUser(Guid mandatorId, string login, string firstName, string lastName)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                // RETURNING hands back the generated intUserCn, which ExecuteScalar reads as the
                // new user's id.
                return connection.ExecuteScalar<int>("INSERT INTO tblUsers (descUserCn, Vorname, Nachname, mandator_id) VALUES (@login, @firstName, @lastName, @mandatorId) RETURNING intUserCn", new { login, firstName, lastName, mandatorId });
            }
        }
    }
}
