namespace Veldabex.BizObjects.Linker
{
    /// <summary>
    /// The kinds of links to an item: its info page, or the item itself.
    /// </summary>
    public enum ItemLinkType
    {
        Info,
        Direct
    }
}
