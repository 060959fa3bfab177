using System;

namespace Veldabex.Core.DTO
{
    /// <summary>
    /// A node of an organisation unit tree.
    /// </summary>
    public class OrgUnitNode
    {
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        public string Title { get; set; }
        public int NodeType { get; set; }
        public bool IsAssigned { get; set; }
    }
}
