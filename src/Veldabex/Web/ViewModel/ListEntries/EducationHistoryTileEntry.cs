using System;
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.ListEntries
{
    /// <summary>
    /// A tile of the education card's history: one item version a learner has done.
    /// </summary>
    public class EducationHistoryTileEntry : TileEntry
    {
        public EducationHistoryTileEntry(Guid id, Guid itemId, ItemType itemType, int? version, string imageUrl, string title, string description)
            : base(id, itemType, imageUrl, title, description, null)
        {
            ItemId = itemId;
            Version = version;
        }

        public Guid ItemId { get; }
        public int? Version { get; }
    }
}
