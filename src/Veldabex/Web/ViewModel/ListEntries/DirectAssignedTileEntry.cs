/*
 * A learner tile for a directly assigned item: the shared tile values go to TileEntry, and an
 * optional start date, an optional end date and a resource lookup are stored read-only.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.ListEntries
{
    /// <summary>
    /// A tile of an item assigned to the learner directly.
    /// </summary>
    public class DirectAssignedTileEntry : TileEntry
    {
        public DirectAssignedTileEntry(Guid id, ItemType itemType, string imageUrl, string title, string info, string link, DateTime? start, DateTime? end, Func<string, string> resourceString)
            : base(id, itemType, imageUrl, title, info, link)
        {
            Start = start;
            End = end;
            ResourceString = resourceString;
        }

        /// <summary>
        /// The constructor stores both dates as passed, with no check on their order.
        /// </summary>
        public DateTime? Start { get; }
        public DateTime? End { get; }
        public Func<string, string> ResourceString { get; }
    }
}
