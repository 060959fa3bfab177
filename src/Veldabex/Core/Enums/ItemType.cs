namespace Veldabex.Core.Enums
{
    /// <summary>
    /// The kinds of learning items. LinkedObjectType uses the same numbers.
    /// </summary>
    public enum ItemType
    {
        All = -1,
        Unknown = 0,
        Theme = 1,
        Test = 2,
        Training = 3,
        Document = 4,
        Module = 5,
        Poll = 6,
        Video = 7,
        Forum = 8,
        DataExchangeArea = 9,
        Link = 10,
        TrainingTitle = 11
    }
}
