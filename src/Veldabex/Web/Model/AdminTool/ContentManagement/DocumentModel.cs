using System;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    /// <summary>
    /// A document item in one version.
    /// </summary>
    public class DocumentModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string FolderName { get; set; }

        /// <summary>
        /// The document's file, relative to the mandator's documents folder.
        /// </summary>
        public string Href { get; set; }

        public int? Weight { get; set; }
        public DateTime ImportedDate { get; set; }
        public int ImportedByUserId { get; set; }
    }
}
