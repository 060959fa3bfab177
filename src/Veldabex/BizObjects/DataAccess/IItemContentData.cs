using System;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Data access for the content versions of items.
    /// </summary>
    public interface IItemContentData
    {
        /// <summary>
        /// Whether the item has a content version for the folder that is up to date with the
        /// folder's files.
        /// </summary>
        bool ValidContentVersionExists(Guid itemId, Guid mandatorId, string folderPath);
    }
}
