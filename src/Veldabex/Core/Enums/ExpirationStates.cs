namespace Veldabex.Core.Enums
{
    /// <summary>
    /// The expiration state of a certification, stored as its number.
    /// </summary>
    public enum ExpirationStates
    {
    }
}
