namespace Veldabex.Core.Enums
{
    /// <summary>
    /// Actions written to a user's action log.
    /// </summary>
    public enum EnumAction
    {
        ActNewUser,
        ActEditUser
    }
}
