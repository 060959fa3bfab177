using System;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Linker
{
    /// <summary>
    /// What a link points to, and which kinds of link are wanted.
    /// </summary>
    public class LinkSpecification
    {
        public LinkSpecification()
        {
        }

        /// <summary>
        /// A specification for the first of the given link kinds.
        /// </summary>
        public LinkSpecification(params ItemLinkType[] allowedLinkTypes)
        {
            LinkType = allowedLinkTypes[0];
        }

        public Guid LinkedObjectId { get; set; }
        public LinkedObjectType LinkedObjectType { get; set; }
        public ItemLinkType LinkType { get; set; }
    }
}
