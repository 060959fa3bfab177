namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    /// <summary>
    /// A WBT theme as it is imported from its manifest.
    /// </summary>
    public class ThemeModel
    {
        /// <summary>
        /// The theme's folder below the mandator's themes folder.
        /// </summary>
        public string ImportPath { get; set; }

        /// <summary>
        /// The start file of the theme, relative to its folder.
        /// </summary>
        public string Href { get; set; }

        /// <summary>
        /// Whether learners are mailed about the update.
        /// </summary>
        public bool UpdateNotificationMailsending { get; set; }

        /// <summary>
        /// The text of the update notification.
        /// </summary>
        public string UpdateNotificationText { get; set; }
    }
}
