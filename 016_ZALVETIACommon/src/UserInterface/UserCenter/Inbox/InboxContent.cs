namespace ZALVETIA.Common.UserInterface.UserCenter.Inbox
{
    /// <summary>
    /// Which of the inbox's contents the tab container shows.
    /// </summary>
    public enum InboxContent
    {
        InboxTab,
        GiftsTab,
        InviteTab,
        FbConnect
    }
}
