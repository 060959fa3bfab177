namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// The mail recipient data of an item, as sp_GetItemMailRecipientData returns it.
    /// </summary>
    public class MailRecipient
    {
    }
}
