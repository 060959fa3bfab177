using System;
using System.IO;
using System.Linq;
using Dapper;
using Veldabex.BizObjects.DataAccess;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Business object for the content versions of items, stored in tblItemContents.
    /// </summary>
    public class BOItemContents : IItemContentData
    {
        /// <summary>
        /// Whether the item has a content version for the folder that was created no earlier than
        /// the newest file in the folder was written.
        /// </summary>
        public bool ValidContentVersionExists(Guid itemId, Guid mandatorId, string folderPath)
        {
            DateTime? created;
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                created = connection.ExecuteScalar<DateTime?>("SELECT MAX(created) FROM tblItemContents WHERE item_id = @itemId AND mandator_id = @mandatorId AND folder = @folderPath",
                    new { itemId, mandatorId, folderPath }, commandTimeout: Database.CommandTimeout);
            }

            return created.HasValue && Directory.EnumerateFiles(folderPath, "*", SearchOption.AllDirectories).All(file => File.GetLastWriteTime(file) <= created.Value);
        }
    }
}
