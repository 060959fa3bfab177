using System;
using System.Linq;
using Dapper;
using Veldabex.BizObjects.DataAccess;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Business object for documents, stored in tblDocuments with their item in tblItems.
    /// </summary>
    public class BODocuments : IDocumentData
    {
        /// <summary>
        /// The current version of a mandator's document, null when there is none.
        /// </summary>
        public DocumentModel GetDocument(Guid documentId, Guid mandatorId, int userId)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                return connection.Query<DocumentModel>("SELECT d.id AS Id, i.title AS Title, d.folderName AS FolderName, d.href AS Href, d.weight AS Weight, d.importedDate AS ImportedDate, d.importedBy_user_id AS ImportedByUserId " +
                    "FROM tblDocuments d INNER JOIN tblItems i ON i.id = d.id WHERE d.id = @documentId AND d.mandator_id = @mandatorId",
                    new { documentId, mandatorId }, commandTimeout: Database.CommandTimeout).FirstOrDefault();
            }
        }
    }
}
