using System.Collections.Generic;

namespace WELRODOR.Utils
{
    /// <summary>
    /// The outcome of an operation with the messages it gave.
    /// </summary>
    public class OperationResult
    {
        /// <summary>
        /// Whether the operation succeeded; null when it has not said.
        /// </summary>
        public bool? Successful { get; set; }

        /// <summary>
        /// The operation's messages, first to last.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// All messages joined by separator.
        /// </summary>
        public string GetAllMessages(string separator)
        {
            return string.Join(separator, Messages);
        }
    }
}
