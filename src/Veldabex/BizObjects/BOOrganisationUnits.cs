using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Business object for organisation units.
    /// </summary>
    public static class BOOrganisationUnits
    {
        /// <summary>
        /// Assigns a user to organisation units, each with a position, on the caller's
        /// connection.
        /// </summary>
        public static void AssignUser2OrganisationUnits(int userId, Dictionary<Guid, OrganisationUnitPosition> assignments, IDbConnection connection)
        {
            connection.Execute("INSERT INTO tblUserOrganisationUnits (user_id, organisationUnit_id, position) VALUES (@userId, @organisationUnitId, @position)",
                assignments.Select(a => new { userId, organisationUnitId = a.Key, position = (int)a.Value }), commandTimeout: Database.CommandTimeout);
        }
    }
}
