namespace Slots.Common.Entities.Inbox
{
    /// <summary>
    /// An item of the user's inbox (a gift, a message, a bonus): its id on the server and where it
    /// stands.
    /// </summary>
    public interface IInboxEntity
    {
        long InboxId { get; }

        InboxItemState State { get; set; }
    }

    /// <summary>
    /// Where an inbox item stands.
    /// </summary>
    public enum InboxItemState
    {
        New,
        Accepted
    }
}
