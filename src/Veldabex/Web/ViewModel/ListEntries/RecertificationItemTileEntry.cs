/*
 * A learner tile for an item whose certification expires: the shared tile values go to TileEntry,
 * and an entry type, an optional expiry date, an expiration state and a date format are stored
 * read-only.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.ListEntries
{
    /// <summary>
    /// A tile of an item whose certification expires.
    /// </summary>
    public class RecertificationItemTileEntry : TileEntry
    {
        public RecertificationItemTileEntry(Type entryType, Guid id, ItemType itemType, string imageUrl, string title, string description, string link, DateTime? validTo, ExpirationStates expirationState, string dateFormat)
            : base(id, itemType, imageUrl, title, description, link)
        {
            EntryType = entryType;
            ValidTo = validTo;
            ExpirationState = expirationState;
            DateFormat = dateFormat;
        }

        public Type EntryType { get; }
        public DateTime? ValidTo { get; }
        public ExpirationStates ExpirationState { get; }
        /// <summary>
        /// The format is kept as text; nothing here applies it to ValidTo.
        /// </summary>
        public string DateFormat { get; }
    }
}
