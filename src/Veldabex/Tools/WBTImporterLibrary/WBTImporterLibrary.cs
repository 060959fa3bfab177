/*
 * Re-imports themes and documents whose source files on disk have changed since they were last
 * imported. Run stores the verbose and quiet flags in instance fields and then processes all
 * themes before all documents. Each pass loads its rows from the database with a joined query and
 * skips rows whose files are missing or unchanged. When a row fails, the pass logs it and
 * continues with the next row. Both passes share the per-mandator user cache that
 * GetUserByMandatorAndLogin fills lazily, and each pass ends by logging its processed, imported
 * and error counts.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using WELRODOR.Utils;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.ThemeImport;
using Veldabex.BizObjects.Versioning;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.Tools.WBTImporterLibrary
{
    public sealed class WBTImporterLibrary
    {
        /// <summary>
        /// Cache of users keyed first by mandator id, then by login. It lives as long as the
        /// singleton, so users looked up during the theme pass are reused by the document pass.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<string, AppUser>> _mandatorUsersByLogin = new Dictionary<Guid, Dictionary<string, AppUser>>();
        private static readonly ILog log = LogManager.GetLogger(typeof(WBTImporterLibrary));

        private static WBTImporterLibrary instance = null;

        /// <summary>
        /// The lock is taken on every read of Instance, so two threads cannot both create an
        /// instance.
        /// </summary>
        private static readonly object lockobj = new object();

        /// <summary>
        /// _verbose adds an up-to-date log line for each unchanged row; _quiet turns missing-file
        /// errors into warnings that are not counted.
        /// </summary>
        private bool _verbose;

        private bool _quiet;


        public static WBTImporterLibrary Instance {
            get {
                lock (lockobj)
                {
                    if (instance == null)
                    {
                        instance = new WBTImporterLibrary();
                    }

                    return instance;
                }
            }
        }
        
        /// <summary>
        ///     Runs the import.
        /// </summary>
        /// <param name="verbose">if set to <c>true</c> [verbose].</param>
        /// <param name="quiet">if set to <c>true</c> [quiet].</param>
        public void Run(bool verbose, bool quiet = false) 
        {
            // The flags must be set before the passes run because both passes read them.
            _verbose = verbose;
            _quiet = quiet;
            
            ReimportWBTs();
            ReimportDocuments();
        }
        
        /// <summary>
        ///     Updates the existing WBTs if the source has changed.
        /// </summary>
        private void ReimportWBTs()
        {
            // Get all themes (WBTs)
            DataTable themeData = FillThemeData();

            // Null means the query failed, which FillThemeData has already logged.
            if (themeData == null || themeData.Rows.Count == 0)
            {
                log.Info("No themes, nothing to do");
                return;
            }

            // All imports in both passes run as this one configured login, resolved separately for
            // each row's mandator.
            string userLogin = ConfigurationManager.AppSettings["DefaultUser"];
            if (string.IsNullOrEmpty(userLogin))
            {
                log.Error("Nothing done. DefaultUser value not defined in configuration file. Please add a DefaultUser key with a valid user value (user account for the defined DefaultMandator).");
                return;
            }

            int importCount = 0;
            int errors = 0;
            // Folder of the running executable, passed to PopulateTheme as the application path.
            string applicationPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            // Walk all WBTs
            foreach (DataRow themeRow in themeData.Rows)
            {
                try
                {
                    // A malformed mandator_id or a missing column throws here and is counted by
                    // the catch below.
                    Guid mandatorId = new Guid(themeRow["mandator_id"].ToString());
                    string mandatorName = themeRow["MandatorName"].ToString();
                    string themePath = themeRow["importPath"].ToString();
                    string manifestFilename = BOTheme.GetManifestFileSystemPath(themePath, mandatorId);
                    string logTitle = GetLogTitle(themeRow);
                    
                    if (!File.Exists(manifestFilename))
                    {
                        string errorMessage =
                            $"Manifestfile  {manifestFilename} does not exist. WBT can not be reimported";
                        // In quiet mode a missing manifest only produces a warning and is left out
                        // of the error count.
                        if (!_quiet)
                        {
                            log.Error(errorMessage);
                            ++errors;
                        }
                        else
                        {
                            log.Warn(errorMessage);
                        }
                        continue;
                    }
                    
                    // The manifest's last write time is compared with the stored importedDate,
                    // which is read back by parsing its string form. A manifest written after that
                    // moment triggers a re-import; an equal or earlier one is skipped.
                    FileInfo manifestFileInfo = new FileInfo(manifestFilename);
                    
                    // no changes - done
                    if (manifestFileInfo.LastWriteTime <= DateTime.Parse(themeRow["importedDate"].ToString()))
                    {
                        if (_verbose)
                        {
                            log.InfoFormat("{0}: '{1}' is up to date.", mandatorName, logTitle);
                        }

                        continue;
                    }

                    // Changed - reimport
                    log.InfoFormat("Importing {0} for mandator {1}", logTitle, mandatorName);
                    
                    // find user
                    AppUser currentUser = GetUserByMandatorAndLogin(mandatorId, mandatorName, userLogin);
                    
                    // Get theme model to upload
                    ThemeModel model;
                    IThemeManifest manifest;
                    // PopulateTheme builds the model and manifest from the theme path; both out
                    // values are only used when the result reports success.
                    OperationResult getModelResult = BOTheme.PopulateTheme(currentUser, themePath, applicationPath, out model, out manifest);
                    
                    // A null Successful counts as failure. The context message is inserted at the
                    // front so it precedes the library's own messages in the log.
                    if (!getModelResult.Successful.GetValueOrDefault())
                    {
                        getModelResult.Messages.Insert(0, string.Format(CultureInfo.CurrentCulture, "Failed to import manifest for path '{0}', user '{1}' and application path '{2}'", themePath, currentUser?.Name, applicationPath));
                        log.ErrorFormat(getModelResult.GetAllMessages("\n"));
                        ++errors;
                        continue;
                    }

                    // if there is a changed mail notification it should not happen during automatic re-import
                    model.UpdateNotificationMailsending = false;
                    model.UpdateNotificationText = null;

                    // Import writes the refreshed model for the row's mandator; importCount only
                    // rises when it returns without throwing.
                    BOTheme.Import(mandatorId, model, BOTheme.ParseTrackableHandling("ChildrenOnly"), manifest);
                    
                    ++importCount;
                }
                catch (Exception ex)
                {
                    // Any failure for a row is logged with its title and stack trace and counted,
                    // then the loop moves on.
                    log.ErrorFormat("Error in handling theme {0}. Following problem {1}", GetLogTitle(themeRow),
                        ex.Message + " " + ex.StackTrace);
                    ++errors;
                }
            }

            // The processed count includes rows skipped as up to date or missing, so it can exceed
            // imported plus errors.
            log.InfoFormat("Number of themes processed: {0} imported: {1}, errors: {2}", themeData.Rows.Count, importCount, errors);
        }

        /// <summary>
        ///     Updates the existing documents if the source has changed.
        /// </summary>
        private void ReimportDocuments()
        {
            DataTable documentTable = FillDocumentData();
            // Only null ends the pass early; an empty table just runs the loop zero times and logs
            // zero counts.
            if (documentTable == null)
            {
                log.Info("No documents, nothing to do");
                return;
            }

            int importCount = 0;
            int errors = 0;

            string userLogin = ConfigurationManager.AppSettings["DefaultUser"];
            if (string.IsNullOrEmpty(userLogin))
            {
                log.Error("Nothing done. DefaultUser value not defined in configuration file. Please add a DefaultUser key with a valid user value (user account for the defined DefaultMandator).");
                return;
            }

            // Fetched once, so every document version created in this run gets the same
            // ImportedDate, taken from the database clock rather than the local machine.
            DateTime databaseTime = Database.GetDatabaseTime();
            
            foreach (DataRow documentRow in documentTable.Rows)
            {
                // Placeholder so the catch still has a label if reading the row fails before
                // GetLogTitle runs, for example when the MandatorName column is missing.
                string logTitle = "<Unknown!>";
                
                try
                {
                    string mandatorName = documentRow["MandatorName"].ToString();
                    logTitle = GetLogTitle(documentRow);
                    Guid mandatorId = CommonHelper.GetGuid(documentRow["mandator_id"]);
                    Guid documentId = CommonHelper.GetGuid(documentRow["id"]);
                    
                    // The global documents folder (Guid.Empty) is checked for every row; if it is
                    // unset, each row throws and is counted as an error.
                    if (BOLibrary.GetMaterialFolderAsUnc(BOLibrary.LibraryType.Documents, Guid.Empty) == null)
                    {
                        throw new Exception("Document folder definition missing in configuration file. (for key=documentsfolderUNC)");
                    }
                    
                    string href = documentRow["href"].ToString();
                    // Paths are normalised to backslashes, so an href like a/b.pdf becomes
                    // rootPath\a\b.pdf.
                    string rootPath = BOLibrary.GetMaterialFolderAsUnc(BOLibrary.LibraryType.Documents, mandatorId).Replace("/", "\\");
                    string documentPath = Path.Combine(rootPath, href).Replace("/", "\\");

                    if (!Directory.Exists(rootPath) || !File.Exists(documentPath))
                    {
                        string errorMessage =
                            $"Failed to find document '{logTitle}' at path '{documentPath}', re-import for this document skipped.";
                        // Same quiet rule as for manifests: a warning only, with no error count.
                        if (!_quiet)
                        {
                            log.Error(errorMessage);
                            ++errors;
                        }
                        else
                        {
                            log.Warn(errorMessage);
                        }
                        continue;
                    }
                    
                    string title = documentRow["title"].ToString();
                    string folderName = documentRow["folderName"].ToString();
                    
                    IItemContentData itemContentData = new BOItemContents();
                    // Unlike themes, no file timestamp is compared here. Whether a new version is
                    // needed is decided by ValidContentVersionExists against the document's
                    // content folder.
                    bool newVersion = !itemContentData.ValidContentVersionExists(documentId, mandatorId, Path.Combine(rootPath, folderName));
                  
                    // new document version required
                    if (newVersion)
                    {
                        AppUser currentUser = GetUserByMandatorAndLogin(mandatorId, mandatorName, userLogin);
                        string contentFolder = Path.Combine(BOLibrary.GetMaterialFolderAsUnc(BOLibrary.LibraryType.Documents, mandatorId).Replace("/", "\\"), folderName);
                        // Only the last segment of the global documents folder path is kept; for
                        // example, a folder ending in \Documents gives Documents.
                        string applicationFolder = new DirectoryInfo(BOLibrary.GetMaterialFolderAsUnc(BOLibrary.LibraryType.Documents, Guid.Empty)).Name;

                        if (currentUser == null)
                        {
                            // Thrown inside the row's try, so a login that cannot be resolved for
                            // this mandator counts as one error and the loop continues.
                            throw new ArgumentNullException("currentUser");
                        }
                        
                        // create document version
                        IDocumentData documentData = new BODocuments();
                        DocumentVersioningCoordinator versionManager = new DocumentVersioningCoordinator(
                            documentData, 
                            new BOItems(), 
                            itemContentData, 
                            new BORecertificationExcludedTargetGroups(), 
                            new DbAuthorizationData(), 
                            new VersionCommitManager(new DbVersionData()), 
                            contentFolder, applicationFolder);
                        
                        // The stored document is loaded as the current version that SaveVersion
                        // receives alongside the new one.
                        DocumentModel model = documentData.GetDocument(documentId, mandatorId, currentUser.UserId);
                      
                        // set data for new version
                        DocumentModel versionToSave = new DocumentModel()
                        {
                            Id = documentId, 
                            Title = title, 
                            FolderName = folderName, 
                            Href = href,
                            Weight = documentRow["weight"] != DBNull.Value ? (int?) documentRow["weight"] : null,
                            ImportedDate = databaseTime,
                            ImportedByUserId = currentUser.UserId
                        };
                        
                        // SaveVersion receives the stored model and the new values built from the
                        // row, where weight becomes null when the column is DBNull. The mandator
                        // passed is the user's own mandator id.
                        var result = versionManager.SaveVersion(model, versionToSave, currentUser.Mandator.Id, currentUser.UserId, false);

                        // A failed save throws, so the catch logs and counts it instead of
                        // counting an import.
                        if (result.Failure)
                        {
                            throw new Exception("Error saving the version details for DocumentModel");
                        }
                      
                        log.InfoFormat("Create new content version of {0} for mandator {1}", logTitle, mandatorName);
                      
                        ++importCount;
                    }
                    else if (_verbose)
                    {
                        log.InfoFormat("{0}: '{1}' is up to date.", mandatorName, logTitle);
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Error in handling document {0}. Following problem {1}", logTitle, ex.Message + " " + ex.StackTrace);
                    ++errors;
                }
            }

            log.InfoFormat("Number of documents processed: {0} imported: {1}, errors: {2}", documentTable.Rows.Count, importCount, errors);
        }

        /// <summary>
        ///     Gets the user for the given mandator and login, cached per mandator.
        /// </summary>
        /// <param name="mandatorId">The mandator identifier.</param>
        /// <param name="mandatorName">Mandator name</param>
        /// <param name="login">The login.</param>
        /// <returns></returns>
        private AppUser GetUserByMandatorAndLogin(Guid mandatorId, string mandatorName, string login)
        {
            Dictionary<string, AppUser> mandatorUsersByLogin;
            // The inner dictionary is created once per mandator and registered before use, so
            // later logins for that mandator reuse it.
            if (!_mandatorUsersByLogin.TryGetValue(mandatorId, out mandatorUsersByLogin))
            {
                mandatorUsersByLogin = new Dictionary<string, AppUser>();
                _mandatorUsersByLogin[mandatorId] = mandatorUsersByLogin;
            }

            // A lookup result is stored as returned, so later calls for the same mandator and
            // login reuse it without querying again.
            if (!mandatorUsersByLogin.ContainsKey(login))
            {
                // quite inefficient to get one by one, but only (very) few users will typicaly be involved, so it's ok
                AppUser user = AppUser.Get(login, mandatorName, "Static");
                mandatorUsersByLogin.Add(login, user);
                return user;
            }

            return mandatorUsersByLogin[login];
        }

        private class UserDetails
        {

            public int Id { get; set; }
            public string FullName { get; set; }
        }
       

        /// <summary>
        ///     Fills the theme data.
        /// </summary>
        /// <returns></returns>
        private DataTable FillThemeData()
        {
            try
            {
                // Selects all columns of the three joined tables plus the mandator name aliased as
                // MandatorName. Rows whose item or mandator is marked deleted are excluded, and
                // ordering by mandator name then title sets the processing and log order.
                StringBuilder themeQuery = new StringBuilder();

                themeQuery.Append("SELECT *, T2.name AS MandatorName ");
                themeQuery.Append("FROM tblThemes AS T1 ");
                themeQuery.Append("INNER JOIN tblMandators AS T2 ON T2.ID = T1.mandator_id ");
                themeQuery.Append("INNER JOIN tblItems AS T3 ON T3.id = T1.id ");
                themeQuery.Append("WHERE T3.deleted is null AND T2.deleted is null ");
                themeQuery.Append("ORDER BY T2.name, T3.title");

                using (DbAccess dataAccess = new DbAccess())
                {
                    return dataAccess.GetDataSetRows(themeQuery.ToString()).Tables[0];
                }
            }
            catch (Exception ex)
            {
                // Any query failure is logged as fatal and turned into a null result, which
                // ReimportWBTs reports as having no themes.
                log.Fatal(ex);
            }

            return null;
        }

        /// <summary>
        ///     Fills the documents data.
        /// </summary>
        /// <returns></returns>
        private DataTable FillDocumentData()
        {
            try
            {
                // Same shape as the theme query, but over tblDocuments.
                StringBuilder documentQuery = new StringBuilder();

                documentQuery.Append("SELECT *, T2.name AS MandatorName ");
                documentQuery.Append("FROM tblDocuments AS T1 ");
                documentQuery.Append("INNER JOIN tblMandators AS T2 ON T2.ID = T1.mandator_id ");
                documentQuery.Append("INNER JOIN tblItems AS T3 ON T3.id = T1.id ");
                documentQuery.Append("WHERE T3.deleted is null AND T2.deleted is null ");
                documentQuery.Append("ORDER BY T2.name, T3.title");

                using (DbAccess dataAccess = new DbAccess())
                {
                    return dataAccess.GetDataSetRows(documentQuery.ToString()).Tables[0];
                }
            }
            catch (Exception ex)
            {
                // On failure null is returned, and ReimportDocuments ends without processing any
                // document.
                log.Fatal(ex);
            }

            return null;
        }

        private string GetLogTitle(DataRow dataRow)
        {
            // A DBNull titleForLearners converts to an empty string, so rows without a learner
            // title fall back to title.
            if (!string.IsNullOrEmpty(dataRow["titleForLearners"].ToString()))
            {
                return dataRow["titleForLearners"].ToString();
            }
            return dataRow["title"].ToString();
        }
    }
}
