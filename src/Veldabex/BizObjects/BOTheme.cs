using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dapper;
using log4net;
using Veldabex.BizObjects.ThemeImport;
using Veldabex.Core;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Business object for WBT themes, which are imported from their manifest, imsmanifest.xml.
    /// </summary>
    public static class BOTheme
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOTheme));

        private const string ManifestFileName = "imsmanifest.xml";

        /// <summary>
        /// The manifest file of a theme: the mandator's themes folder, the theme's import path and
        /// imsmanifest.xml.
        /// </summary>
        public static string GetManifestFileSystemPath(string themePath, Guid mandatorId)
        {
            return Path.Combine(BOLibrary.GetMaterialFolderAsUnc(BOLibrary.LibraryType.Themes, mandatorId), themePath, ManifestFileName);
        }

        /// <summary>
        /// Reads the manifest of the user's mandator's theme into a model and a manifest. The
        /// theme's start file is the resource of the default organization's first item. Fails
        /// with a message when the manifest can't be read or names no start file.
        /// </summary>
        public static OperationResult PopulateTheme(AppUser user, string themePath, string applicationPath, out ThemeModel model, out IThemeManifest manifest)
        {
            model = null;
            manifest = null;
            var result = new OperationResult();
            string manifestPath = GetManifestFileSystemPath(themePath, user.MandantId);
            try
            {
                XElement root = XDocument.Load(manifestPath).Root;
                Func<XElement, string, XElement[]> children = (parent, name) => parent?.Elements().Where(e => e.Name.LocalName == name).ToArray() ?? new XElement[0];

                XElement organizations = children(root, "organizations").FirstOrDefault();
                string defaultOrganization = (string)organizations?.Attribute("default");
                XElement organization = children(organizations, "organization").FirstOrDefault(o => (string)o.Attribute("identifier") == defaultOrganization)
                    ?? children(organizations, "organization").FirstOrDefault();
                string resourceId = (string)organization?.Descendants().FirstOrDefault(e => e.Name.LocalName == "item" && e.Attribute("identifierref") != null)?.Attribute("identifierref");
                string href = (string)children(children(root, "resources").FirstOrDefault(), "resource").FirstOrDefault(r => (string)r.Attribute("identifier") == resourceId)?.Attribute("href");

                if (href == null)
                {
                    result.Successful = false;
                    result.Messages.Add($"Manifest '{manifestPath}' names no start file.");
                    return result;
                }

                model = new ThemeModel { ImportPath = themePath, Href = href };
                manifest = new ThemeManifest((string)root.Attribute("identifier"));
                result.Successful = true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Xml.XmlException)
            {
                result.Successful = false;
                result.Messages.Add($"Manifest '{manifestPath}' can't be read: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Parses the name of a TrackableHandling.
        /// </summary>
        public static TrackableHandling ParseTrackableHandling(string name)
        {
            return (TrackableHandling)Enum.Parse(typeof(TrackableHandling), name);
        }

        /// <summary>
        /// Stores the theme's manifest identifier, start file and trackable handling on the
        /// mandator's theme with the model's import path, and sets its importedDate to now.
        /// </summary>
        public static Result Import(Guid mandatorId, ThemeModel model, TrackableHandling trackableHandling, IThemeManifest manifest)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                int rows = connection.Execute("UPDATE tblThemes SET manifestIdentifier = @identifier, href = @href, trackableHandling = @trackableHandling, importedDate = @importedDate WHERE mandator_id = @mandatorId AND importPath = @importPath",
                    new { identifier = manifest.Identifier, href = model.Href, trackableHandling = (int)trackableHandling, importedDate = DateTime.Now, mandatorId, importPath = model.ImportPath }, commandTimeout: Database.CommandTimeout);
                if (rows == 0)
                {
                    log.ErrorFormat("No theme with import path '{0}' in mandator {1}", model.ImportPath, mandatorId);
                    return Result.Fail($"No theme with import path '{model.ImportPath}'");
                }
            }

            return Result.Ok();
        }
    }
}
