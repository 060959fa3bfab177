using Veldabex.RuntimeManagement;

namespace Veldabex.Core.Utils
{
    /// <summary>
    /// Receives log messages from business objects.
    /// </summary>
    public interface ILoggingDelegator
    {
        /// <summary>
        /// Logs a message with a severity.
        /// </summary>
        void Log(Severity severity, string message);
    }
}
