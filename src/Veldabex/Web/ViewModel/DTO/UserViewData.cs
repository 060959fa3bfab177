namespace Veldabex.Web.ViewModel.DTO
{
    /// <summary>
    /// A participant as a list shows it.
    /// </summary>
    public class UserViewData
    {
        public int Id { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public bool IsOnline { get; set; }
        public string EncryptedId { get; set; }
        public bool IsVisitor { get; set; }
    }
}
