namespace ZALVETIA.Common.UI.UserInterface.UserCenter.Inbox
{
    /// <summary>
    /// What the inbox tab shows: its list, or the empty state.
    /// </summary>
    public enum InboxTabState
    {
        List,
        NoItems
    }
}
