namespace Veldabex.Web.UI.ViewModel.Tabs
{
    /// <summary>
    /// The tabs of an item's info page.
    /// </summary>
    public class ItemInfoTab
    {
        /// <summary>
        /// The tab names used in the "tabname" query parameter.
        /// </summary>
        public static class TabNames
        {
            public const string PrerequisitesTab = "Prerequisites";
            public const string TestLearningRecommendations = "TestLearningRecommendations";
        }
    }
}
