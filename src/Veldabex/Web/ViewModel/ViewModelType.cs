namespace Veldabex.Web.ViewModel
{
    /// <summary>
    /// The view an item is opened in, sent to the database as its number.
    /// </summary>
    public enum ViewModelType
    {
    }
}
