namespace Veldabex.Core.API
{
    /// <summary>
    /// The kind of a user's contact.
    /// </summary>
    public enum ApiUserContactType
    {
        Business = 1,
        Personal = 2
    }
}
