using System;
using System.Linq;
using Dapper;
using log4net;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;
using Veldabex.DataAccess;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// A user of a mandator, read from tblUsers.
    /// </summary>
    public class AppUser : IAppUser
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AppUser));

        private const string SelectUsers = "SELECT u.intUserCn AS UserId, u.descUserCn AS Login, u.Vorname AS FirstName, u.Nachname AS LastName, u.mandator_id AS MandantId FROM tblUsers u ";

        /// <summary>
        /// The user's id.
        /// </summary>
        public int UserId { get; private set; }

        /// <summary>
        /// The id of the user's mandator.
        /// </summary>
        public Guid MandantId { get; private set; }

        /// <summary>
        /// The user's mandator.
        /// </summary>
        public Mandator Mandator { get; private set; }

        public string Login { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }

        /// <summary>
        /// The full name, e.g. "Lee, Ann (alee)".
        /// </summary>
        public string Name => FullUserNameCreator.Create(FirstName, LastName, Login);

        /// <summary>
        /// Loads a user by id, null when there is none. Deleted users are found only with
        /// includeDeleted.
        /// </summary>
        public static AppUser Get(int userId, bool includeDeleted = false)
        {
            return Load(SelectUsers + "WHERE u.intUserCn = @userId" + (includeDeleted ? "" : " AND u.deleted IS NULL"), new { userId });
        }

        /// <summary>
        /// Loads the user with the login in the mandator of that name, null when there is none.
        /// The login type does not change which user is found.
        /// </summary>
        public static AppUser Get(string login, string mandatorName, string loginType)
        {
            return Load(SelectUsers + "INNER JOIN tblMandators m ON m.ID = u.mandator_id WHERE u.descUserCn = @login AND m.name = @mandatorName AND u.deleted IS NULL AND m.deleted IS NULL", new { login, mandatorName });
        }

        private static AppUser Load(string sql, object parameters)
        {
            AppUser user;
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                user = connection.Query<AppUser>(sql, parameters, commandTimeout: Database.CommandTimeout).FirstOrDefault();
            }

            if (user != null)
            {
                user.Mandator = BOMandator.GetMandator(user.MandantId);
            }

            return user;
        }

        /// <summary>
        /// The text of a resource key, from the embedded Strings.resx.
        /// </summary>
        public string ResourceString(string key)
        {
            return Mandator.ResourceString(key);
        }

        /// <summary>
        /// Writes an action of this user to the log.
        /// </summary>
        public void LogAction(EnumAction action, string text)
        {
            log.InfoFormat("User {0} of mandator {1}: {2} {3}", UserId, MandantId, action, text);
        }
    }
}
