/*
 * Holds one user's fields as plain settable properties with no checks or logic; only the nullable
 * fields, strings and contacts can stay unset, since the int and bool fields default to 0 and
 * false.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.Core.API
{
    /// <summary>
    /// A user as the API reads and writes it.
    /// </summary>
    public class ApiUser
    {
        public int UserId { get; set; }
        public string Logon { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string Password { get; set; }
        public string Title { get; set; }
        public string Division { get; set; }
        public string Office { get; set; }
        public string CompanyAD { get; set; }
        public string BusinessUnit { get; set; }
        public string EmployeeId { get; set; }
        public string RegisterNumber { get; set; }
        public string SsoId { get; set; }
        public int LanguageId { get; set; }
        public int SecurityId { get; set; }
        public int RemindAppointmentBefore { get; set; }
        public int Gender { get; set; }
        public int UserStatus { get; set; }
        /// <summary>
        /// Nullable, so a user with no region reads as null, unlike the int fields above, which
        /// read as 0 when never set.
        /// </summary>
        public int? Region { get; set; }
        public bool ViewDoorpage { get; set; }
        public bool Blocked { get; set; }
        public bool RemindAppointment { get; set; }
        public bool RemindForumASAP { get; set; }
        public bool RemindForumDaily { get; set; }
        public bool RemindNews { get; set; }
        public bool RemindDataExchangeASAP { get; set; }
        public bool RemindDataExchangeDaily { get; set; }
        /// <summary>
        /// These three dates are nullable and start as null, so a missing date is not a default
        /// DateTime.
        /// </summary>
        public DateTime? AccountExpiresOn { get; set; }
        public DateTime? Birthday { get; set; }
        public DateTime? UserStatusStart { get; set; }

        /// <summary>
        /// Custom attribute values by attribute number.
        /// </summary>
        public Dictionary<int, string> CustomAttributes { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// Both contacts start as null, unlike CustomAttributes, so readers must handle a user
        /// without one; nothing here ties a contact's own ContactType to the slot it sits in.
        /// </summary>
        public ApiUserContact BusinessContact { get; set; }
        public ApiUserContact PersonalContact { get; set; }
    }
}
