namespace Veldabex.BizObjects.ThemeImport
{
    /// <summary>
    /// A WBT theme's manifest (imsmanifest.xml).
    /// </summary>
    public interface IThemeManifest
    {
        /// <summary>
        /// The manifest's identifier.
        /// </summary>
        string Identifier { get; }
    }
}
