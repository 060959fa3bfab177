using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    /// <summary>
    /// An organisation unit tree node with the permission granted on it.
    /// </summary>
    public class OrgUnitPermissionNode : OrgUnitNode
    {
        /// <summary>
        /// The permission on an assigned unit, null otherwise.
        /// </summary>
        public Right? OrganisationUnitPermission { get; set; }
    }
}
