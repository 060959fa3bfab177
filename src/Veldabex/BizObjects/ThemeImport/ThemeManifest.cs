namespace Veldabex.BizObjects.ThemeImport
{
    /// <summary>
    /// A manifest read from imsmanifest.xml.
    /// </summary>
    public class ThemeManifest : IThemeManifest
    {
        public ThemeManifest(string identifier)
        {
            Identifier = identifier;
        }

        /// <summary>
        /// The manifest's identifier.
        /// </summary>
        public string Identifier { get; }
    }
}
