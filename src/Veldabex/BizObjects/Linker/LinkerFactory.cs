using System;
using Veldabex.Core.Interfaces;

namespace Veldabex.BizObjects.Linker
{
    /// <summary>
    /// Creates link generators.
    /// </summary>
    public static class LinkerFactory
    {
        /// <summary>
        /// A generator for links below urlRoot; with absolute, the links start with the scheme and
        /// host of requestUrl. A returnUrl is passed on in the link's query.
        /// </summary>
        public static LinkGenerator CreateGenerator(LinkSpecification specification, Mandator mandator, IAppUser user, Uri requestUrl, string urlRoot, bool absolute = false, string returnUrl = null)
        {
            string baseUrl = absolute ? new Uri(new Uri(requestUrl.GetLeftPart(UriPartial.Authority)), urlRoot).ToString() : urlRoot;
            return new LinkGenerator(specification, baseUrl, returnUrl);
        }
    }
}
