/*
 * Declares item operations: creating and removing temporary item versions, resetting
 * requalification and reading item info.
 */
using System;
using System.Data;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Item data access, as BOItems provides it.
    /// </summary>
    public interface IItemData
    {
        Result<Item> CreateTempVersion(Item item, int currentUserId);

        /// <summary>
        /// Reports success as a bool, unlike the Result of the others.
        /// </summary>
        bool RemoveTempVersion(Guid id, int version);

        Result ResetItemRequalification(Guid itemId);

        /// <summary>
        /// Returns an untyped DataRow, read by column name.
        /// </summary>
        DataRow ItemInfos(Guid id, int? userId, Guid? module_id, Guid? eduOffer_id, int? version);
    }
}
