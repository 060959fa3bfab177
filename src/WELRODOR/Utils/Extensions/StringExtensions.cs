namespace WELRODOR.Utils.Extensions
{
    /// <summary>
    /// Extension methods for strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Drops everything up to and including the first occurrence of text. A string without
        /// text is returned whole.
        /// </summary>
        public static string RemoveTextBefore(this string value, string text)
        {
            int index = value.IndexOf(text, System.StringComparison.Ordinal);
            return index < 0 ? value : value.Substring(index + text.Length);
        }
    }
}
