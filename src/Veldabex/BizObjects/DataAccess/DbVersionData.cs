using System;
using System.Data;
using Dapper;
using log4net;
using Veldabex.Core;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Data access for versions of items and their content.
    /// </summary>
    public class DbVersionData
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DbVersionData));

        /// <summary>
        /// Deletes one version of a row: the row of the given table whose idColumn is id and
        /// whose version column is version.
        /// </summary>
        public static Result DeleteTempVersion(Guid id, int version, string table, string idColumn)
        {
            try
            {
                using (var connection = Database.CreateConnection())
                {
                    connection.Open();
                    connection.Execute($"DELETE FROM {table} WHERE {idColumn} = @id AND version = @version", new { id, version }, commandTimeout: Database.CommandTimeout);
                }

                return Result.Ok();
            }
            catch (Exception ex)
            {
                log.Error($"Failed to delete version {version} of {id} in {table}", ex);
                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Stores a new version of a document in one transaction: its title, file, weight and
        /// import data, its version number raised by one, and a content version for its folder.
        /// </summary>
        public void SaveDocumentVersion(DocumentModel document, Guid mandatorId, string contentFolder)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    var parameters = new { document.Id, document.Title, document.FolderName, document.Href, document.Weight, document.ImportedDate, document.ImportedByUserId, mandatorId, contentFolder };
                    connection.Execute("UPDATE tblItems SET title = @Title WHERE id = @Id", parameters, transaction, Database.CommandTimeout);
                    connection.Execute("UPDATE tblDocuments SET folderName = @FolderName, href = @Href, weight = @Weight, importedDate = @ImportedDate, importedBy_user_id = @ImportedByUserId, version = version + 1 WHERE id = @Id AND mandator_id = @mandatorId",
                        parameters, transaction, Database.CommandTimeout);
                    connection.Execute("INSERT INTO tblItemContents (item_id, mandator_id, version, folder, created, createdBy_user_id) SELECT id, mandator_id, version, @contentFolder, @ImportedDate, @ImportedByUserId FROM tblDocuments WHERE id = @Id AND mandator_id = @mandatorId",
                        parameters, transaction, Database.CommandTimeout);
                    transaction.Commit();
                }
            }
        }
    }
}
