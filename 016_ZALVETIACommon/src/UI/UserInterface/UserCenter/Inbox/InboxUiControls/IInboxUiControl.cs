namespace ZALVETIA.Common.UI.UserInterface.UserCenter.Inbox.InboxUiControls
{
    /// <summary>
    /// An item of the inbox's list.
    /// </summary>
    public interface IInboxUiControl
    {
    }

    /// <summary>
    /// An inbox item whose coins the user collects.
    /// </summary>
    public interface ICollectCoinsUiControl
    {
    }
}
