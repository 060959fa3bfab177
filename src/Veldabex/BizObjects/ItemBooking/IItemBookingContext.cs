namespace Veldabex.BizObjects.ItemBooking
{
    /// <summary>
    /// A booking of an item for a user.
    /// </summary>
    public interface IItemBookingContext
    {
        /// <summary>
        /// The id of the booked user.
        /// </summary>
        int UserId { get; }
    }
}
