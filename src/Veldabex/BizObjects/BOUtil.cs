using WBT.Security;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Helpers for business objects.
    /// </summary>
    public static class BOUtil
    {
        /// <summary>
        /// A user id hidden for one session: the one-way hash of session and id, which the
        /// session can compute again to find the user.
        /// </summary>
        public static string GetEncryptedId(int userId, string sessionId)
        {
            return Cryptor.OneWayEncription(sessionId + ":" + userId);
        }
    }
}
