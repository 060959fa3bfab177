namespace Veldabex.BizObjects
{
    /// <summary>
    /// Business object for stored files.
    /// </summary>
    public static class BOFiles
    {
        /// <summary>
        /// The URL below urlRoot that delivers a stored file; inline files are shown in the
        /// browser rather than downloaded.
        /// </summary>
        public static string GetFileURL(string urlRoot, string fileId, bool inline)
        {
            return urlRoot.TrimEnd('/') + "/GetFile.ashx?id=" + fileId + (inline ? "&inline=true" : string.Empty);
        }
    }
}
