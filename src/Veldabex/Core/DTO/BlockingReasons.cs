using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    /// <summary>
    /// Why an item is blocked for a user, as sp_GetBlockedItemReasons returns it.
    /// </summary>
    public class BlockingReasons
    {
        public ItemType ItemType { get; set; }
        public int isBlockedByModuleReadyForVoluntaryOverride { get; set; }
        public int? isModuleBlockedByPrecondition { get; set; }
        public bool isBlockedByModuleTimeRestriction { get; set; }
        public bool isBlockedByItemPrecondition { get; set; }
        public bool isBlockedByItemTimeRestriction { get; set; }
        public bool? isLearningPaths { get; set; }
        public bool? isMaxExecutionsExceeded { get; set; }
    }
}
