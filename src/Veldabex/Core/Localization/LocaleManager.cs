using System.Resources;

namespace Veldabex.Core.Localization
{
    /// <summary>
    /// Reads the texts of the embedded resource file Strings.resx.
    /// </summary>
    public static class LocaleManager
    {
        private static readonly ResourceManager Strings = new ResourceManager("Veldabex.Strings", typeof(LocaleManager).Assembly);

        /// <summary>
        /// Returns the text for a resource key, or null when the key is unknown.
        /// </summary>
        public static string GetString(string key)
        {
            return Strings.GetString(key);
        }
    }
}
