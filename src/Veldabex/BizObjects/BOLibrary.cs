using System;
using System.Configuration;
using System.IO;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// The folders that hold learning material.
    /// </summary>
    public static class BOLibrary
    {
        /// <summary>
        /// The kinds of material, each with its base folder setting.
        /// </summary>
        public enum LibraryType
        {
            /// <summary>
            /// Documents, below the setting documentsfolderUNC.
            /// </summary>
            Documents,

            /// <summary>
            /// WBT themes, below the setting themesfolderUNC.
            /// </summary>
            Themes
        }

        /// <summary>
        /// The base folder that the configuration names for the type; for a mandator id, the
        /// mandator's subfolder of it (named by the id); null when the setting is missing.
        /// </summary>
        public static string GetMaterialFolderAsUnc(LibraryType type, Guid mandatorId)
        {
            string folder = ConfigurationManager.AppSettings[type == LibraryType.Documents ? "documentsfolderUNC" : "themesfolderUNC"];
            if (folder == null || mandatorId == Guid.Empty)
            {
                return folder;
            }

            return Path.Combine(folder, mandatorId.ToString());
        }
    }
}
