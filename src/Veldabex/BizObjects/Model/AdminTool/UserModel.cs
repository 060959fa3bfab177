/*
 * Holds one user's data for the admin tool as settable properties: core fields, contacts,
 * organisation units and roles, target groups and custom attributes, with no behaviour of its own.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.Model.AdminTool
{
    /// <summary>
    /// A user as the admin tool edits it.
    /// </summary>
    public class UserModel
    {
        /// <summary>
        /// Id is nullable; null means the model holds no user id.
        /// </summary>
        public int? Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Logon { get; set; }
        public string Title { get; set; }
        public string Password { get; set; }
        public string InternalID { get; set; }
        public string ExternalID { get; set; }
        public string SsoID { get; set; }
        public string Company { get; set; }
        public string Division { get; set; }
        public string Office { get; set; }
        public string Region { get; set; }
        public string NetucateId { get; set; }
        public string GutberatenId { get; set; }
        public string TeamsLink { get; set; }
        public string InstanceLink { get; set; }
        /// <summary>
        /// Gender, Role and UserStatus are plain ints rather than enums, so nothing here limits
        /// their range.
        /// </summary>
        public int Gender { get; set; }
        public int Role { get; set; }
        public int UserStatus { get; set; }
        public bool PasswordChanged { get; set; }
        public bool Blocked { get; set; }
        public bool HasImporterID { get; set; }
        public bool IsQualifiedTrainer { get; set; }
        /// <summary>
        /// The dates are nullable, so an unset date stays null.
        /// </summary>
        public DateTime? ExpiresOn { get; set; }
        public DateTime? Birthday { get; set; }
        public DateTime? Modified { get; set; }
        public DateTime? UserStatusStart { get; set; }
        public int? Language_Id { get; set; }
        public int? ViteroId { get; set; }
        public Guid Mandator_Id { get; set; }
        public Guid? FirstTalnoniaSeminarID { get; set; }
        public Guid? CurrentTalnoniaSeminarID { get; set; }
        public Guid? AzureId { get; set; }
        /// <summary>
        /// Both maps key by unit id with an int value; AssignUser2OrganisationUnits takes an
        /// OrganisationUnitPosition per unit id and writes it back as an int.
        /// </summary>
        public Dictionary<Guid, int> OrganisationUnits { get; set; }
        public Dictionary<Guid, int> OrganisationRoles { get; set; }
        /// <summary>
        /// One BOUser.ContactData for each kind of contact; either can be null.
        /// </summary>
        public BOUser.ContactData BusinessContact { get; set; }
        public BOUser.ContactData PrivateContact { get; set; }
        public BOUser.GDV.UserAttributes GDVAttributes { get; set; }
        public string[] CustomAttributes { get; set; }
        /// <summary>
        /// Target groups are identified by int ids, unlike the Guid ids of organisation units.
        /// </summary>
        public List<int> AssignedTargetGroups { get; set; }
        public List<int> ManagerForTargetGroups { get; set; }
    }
}
