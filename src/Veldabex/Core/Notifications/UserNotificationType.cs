namespace Veldabex.Core.Notifications
{
    /// <summary>
    /// The kinds of notifications sent to users, stored as their numbers.
    /// </summary>
    public enum UserNotificationType
    {
    }
}
