using System;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning
{
    /// <summary>
    /// Commits new versions to the database.
    /// </summary>
    public class VersionCommitManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(VersionCommitManager));

        private readonly DbVersionData _versionData;

        public VersionCommitManager(DbVersionData versionData)
        {
            _versionData = versionData;
        }

        /// <summary>
        /// Commits a new version of a document with a content version for contentFolder; a
        /// database error gives a failed Result.
        /// </summary>
        public Result CommitDocumentVersion(DocumentModel document, Guid mandatorId, string contentFolder)
        {
            try
            {
                _versionData.SaveDocumentVersion(document, mandatorId, contentFolder);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                log.Error($"Failed to commit a version of document {document.Id}", ex);
                return Result.Fail(ex.Message);
            }
        }
    }
}
