namespace Veldabex.Core.Enums
{
    /// <summary>
    /// The certification kinds of an item.
    /// </summary>
    public enum CertificationType
    {
        NoCertification = 0
    }
}
