namespace Veldabex.Core.Enums
{
    /// <summary>
    /// A permission level, stored as its number.
    /// </summary>
    public enum Right
    {
    }
}
