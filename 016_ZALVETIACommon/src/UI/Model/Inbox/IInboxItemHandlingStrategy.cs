namespace ZALVETIA.Common.UI.Model.Inbox
{
    /// <summary>
    /// How an inbox item is handled when its control's buttons are used (collect, accept, send
    /// back...): the inbox's click events hand it on to the handler of the item's kind.
    /// </summary>
    public interface IInboxItemHandlingStrategy
    {
    }
}
