namespace Veldabex.Core.API
{
    /// <summary>
    /// A user's business or personal contact, as the API reads and writes it.
    /// </summary>
    public class ApiUserContact
    {
        public ApiUserContactType ContactType { get; set; }
        public int UserId { get; set; }
        public string Country { get; set; }
        public string ZipCode { get; set; }
        public string Town { get; set; }
        public string StreetName { get; set; }
        public string StreetNumber { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string LockBox { get; set; }
    }
}
