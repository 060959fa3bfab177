using System;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Data access for documents.
    /// </summary>
    public interface IDocumentData
    {
        /// <summary>
        /// The current version of a mandator's document, null when there is none.
        /// </summary>
        DocumentModel GetDocument(Guid documentId, Guid mandatorId, int userId);
    }
}
