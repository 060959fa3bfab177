using System;
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.ListEntries
{
    /// <summary>
    /// What every learner tile shows: an item with its image, title, description and link.
    /// </summary>
    public abstract class TileEntry
    {
        protected TileEntry(Guid id, ItemType itemType, string imageUrl, string title, string description, string link)
        {
            Id = id;
            ItemType = itemType;
            ImageUrl = imageUrl;
            Title = title;
            Description = description;
            Link = link;
        }

        public Guid Id { get; }
        public ItemType ItemType { get; }
        public string ImageUrl { get; }
        public string Title { get; }
        public string Description { get; }
        public string Link { get; }
    }
}
