using WELRODOR.Navigation;

namespace Veldabex.BizObjects.Linker
{
    /// <summary>
    /// Builds the link that a LinkSpecification describes.
    /// </summary>
    public class LinkGenerator
    {
        private readonly LinkSpecification _specification;
        private readonly string _baseUrl;
        private readonly string _returnUrl;

        internal LinkGenerator(LinkSpecification specification, string baseUrl, string returnUrl)
        {
            _specification = specification;
            _baseUrl = baseUrl;
            _returnUrl = returnUrl;
        }

        /// <summary>
        /// The link to the item's info page (ItemInfo.aspx) or to the item itself (Item.aspx),
        /// with the item's id and type.
        /// </summary>
        public string GenerateLink()
        {
            string page = _specification.LinkType == ItemLinkType.Info ? "ItemInfo.aspx" : "Item.aspx";
            string link = LinkBuilder.AddQueryParam(_baseUrl.TrimEnd('/') + "/" + page, "id", _specification.LinkedObjectId, true);
            link = LinkBuilder.AddQueryParam(link, "type", (int)_specification.LinkedObjectType, true);
            return _returnUrl == null ? link : LinkBuilder.AddQueryParam(link, "returnUrl", _returnUrl, true);
        }
    }
}
