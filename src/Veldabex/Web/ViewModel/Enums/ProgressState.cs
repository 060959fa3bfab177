namespace Veldabex.Web.ViewModel.Enums
{
    /// <summary>
    /// A learner's progress on an item, sent to the database as its number.
    /// </summary>
    public enum ProgressState
    {
    }
}
