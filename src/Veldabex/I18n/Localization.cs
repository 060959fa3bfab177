using System;

namespace Veldabex.I18n
{
    /// <summary>
    /// Formats taken from a user's resource texts.
    /// </summary>
    public class Localization
    {
        private readonly Func<string, string> _resourceString;

        public Localization(Func<string, string> resourceString)
        {
            _resourceString = resourceString;
        }

        /// <summary>
        /// The date format without time, e.g. "MM/dd/yyyy".
        /// </summary>
        public string ShortDateOnlyFormat => _resourceString("Localization.ShortDateOnlyFormat");
    }
}
