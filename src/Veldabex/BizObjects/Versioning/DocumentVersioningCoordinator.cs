using System;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning
{
    /// <summary>
    /// Saves new versions of a document whose content lies in contentFolder.
    /// </summary>
    public class DocumentVersioningCoordinator
    {
        private readonly DbAuthorizationData _authorizationData;
        private readonly VersionCommitManager _versionCommitManager;
        private readonly string _contentFolder;

        /// <summary>
        /// The coordinator for one document's content folder. applicationFolder is the name of
        /// the base documents folder.
        /// </summary>
        public DocumentVersioningCoordinator(IDocumentData documentData, IItemData itemData, IItemContentData itemContentData, BORecertificationExcludedTargetGroups excludedTargetGroups,
            DbAuthorizationData authorizationData, VersionCommitManager versionCommitManager, string contentFolder, string applicationFolder)
        {
            _authorizationData = authorizationData;
            _versionCommitManager = versionCommitManager;
            _contentFolder = contentFolder;
        }

        /// <summary>
        /// Saves newVersion as the next version of the current document, for a user of the
        /// mandator. Fails when there is no current document or the user is not the mandator's.
        /// Notifications are not sent by this tool, so notifyUsers is not used.
        /// </summary>
        public Result SaveVersion(DocumentModel current, DocumentModel newVersion, Guid mandatorId, int userId, bool notifyUsers)
        {
            if (current == null)
            {
                return Result.Fail($"Document {newVersion.Id} not found");
            }

            if (!_authorizationData.IsUserOfMandator(userId, mandatorId))
            {
                return Result.Fail($"User {userId} may not change documents of mandator {mandatorId}");
            }

            return _versionCommitManager.CommitDocumentVersion(newVersion, mandatorId, _contentFolder);
        }
    }
}
