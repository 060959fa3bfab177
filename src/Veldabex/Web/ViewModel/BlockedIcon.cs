namespace Veldabex.Web.ViewModel
{
    /// <summary>
    /// An icon that tells a learner why an item is blocked.
    /// </summary>
    public class BlockedIcon
    {
        public string ToolTip { get; set; }
        public string CssClass { get; set; }
        public string NavigationUrl { get; set; }
    }
}
