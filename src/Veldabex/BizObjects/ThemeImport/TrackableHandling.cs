namespace Veldabex.BizObjects.ThemeImport
{
    /// <summary>
    /// Which parts of a theme record learner progress.
    /// </summary>
    public enum TrackableHandling
    {
        /// <summary>
        /// Only the theme's child items, not the theme itself.
        /// </summary>
        ChildrenOnly
    }
}
