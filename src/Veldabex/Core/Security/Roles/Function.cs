namespace Veldabex.Core.Security.Roles
{
    /// <summary>
    /// The functions a user can hold, sent to the database by name.
    /// </summary>
    public enum Function
    {
    }
}
