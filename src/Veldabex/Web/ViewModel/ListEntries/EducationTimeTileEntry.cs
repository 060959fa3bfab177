/*
 * A learner tile for an item that counts toward education time: the shared tile values go to
 * TileEntry, and the education time, an optional available-from date, an optional open-training
 * count and a resource lookup are stored read-only.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.ListEntries
{
    /// <summary>
    /// A tile of an item that counts toward a learner's education time.
    /// </summary>
    public class EducationTimeTileEntry : TileEntry
    {
        /// <summary>
        /// The resource lookup comes first here, unlike the other tile constructors.
        /// </summary>
        public EducationTimeTileEntry(Func<string, string> resourceString, Guid id, ItemType itemType, string imageUrl, string title, string description, string link, int educationTime, DateTime? availableFrom, int? trainingOpenAmount)
            : base(id, itemType, imageUrl, title, description, link)
        {
            ResourceString = resourceString;
            EducationTime = educationTime;
            AvailableFrom = availableFrom;
            TrainingOpenAmount = trainingOpenAmount;
        }

        public Func<string, string> ResourceString { get; }
        public int EducationTime { get; }
        public DateTime? AvailableFrom { get; }
        public int? TrainingOpenAmount { get; }
    }
}
