namespace Slots.Common.Entities.Inbox
{
    /// <summary>
    /// The inbox row that accepts all pending invites at once; Value counts the invites still pending.
    /// </summary>
    public class AcceptAllEntity : IInboxEntity
    {
        public long InboxId { get; set; }

        public InboxItemState State { get; set; }

        public int Value { get; set; }
    }
}
