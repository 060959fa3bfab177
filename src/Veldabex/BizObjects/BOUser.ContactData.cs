/*
 * Holds one business or private contact of a user as plain settable properties; UserModel carries
 * one of each kind.
 */
using Veldabex.Core.API;

namespace Veldabex.BizObjects
{
    public partial class BOUser
    {
        /// <summary>
        /// A user's business or private contact.
        /// </summary>
        public partial class ContactData
        {
            public int UserId { get; set; }
            /// <summary>
            /// Type tells which of the user's contacts this is.
            /// </summary>
            public ApiUserContactType Type { get; set; }
            /// <summary>
            /// CountryValue is nullable, so a contact can have no country.
            /// </summary>
            public Country? CountryValue { get; set; }
            public string ZipCode { get; set; }
            public string Town { get; set; }
            public string Street { get; set; }
            public string Number { get; set; }
            public string LockBox { get; set; }
            public string Phone { get; set; }
            public string Mobile { get; set; }
            public string EMail { get; set; }
        }
    }
}
