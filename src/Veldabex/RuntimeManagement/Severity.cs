namespace Veldabex.RuntimeManagement
{
    /// <summary>
    /// The severity of a log message.
    /// </summary>
    public enum Severity
    {
        Info
    }
}
