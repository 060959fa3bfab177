using System;

namespace WELRODOR.Navigation
{
    /// <summary>
    /// Builds links.
    /// </summary>
    public static class LinkBuilder
    {
        /// <summary>
        /// Appends name=value to the url's query, URL-encoding the value when encode is set.
        /// </summary>
        public static string AddQueryParam(string url, string name, object value, bool encode)
        {
            string text = Convert.ToString(value);
            return url + (url.Contains("?") ? "&" : "?") + name + "=" + (encode ? Uri.EscapeDataString(text) : text);
        }
    }
}
