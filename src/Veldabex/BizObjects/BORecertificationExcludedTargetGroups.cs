namespace Veldabex.BizObjects
{
    /// <summary>
    /// Business object for the target groups excluded from an item's recertification.
    /// </summary>
    public class BORecertificationExcludedTargetGroups
    {
    }
}
