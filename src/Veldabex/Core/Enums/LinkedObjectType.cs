namespace Veldabex.Core.Enums
{
    /// <summary>
    /// The kind of object a link points to, numbered as ItemType.
    /// </summary>
    public enum LinkedObjectType
    {
    }
}
