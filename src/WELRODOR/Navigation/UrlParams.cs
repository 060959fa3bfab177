namespace WELRODOR.Navigation
{
    /// <summary>
    /// Names of query parameters.
    /// </summary>
    public static class UrlParams
    {
        /// <summary>
        /// The id of the module an item is opened in.
        /// </summary>
        public const string Module = "module_id";
    }
}
