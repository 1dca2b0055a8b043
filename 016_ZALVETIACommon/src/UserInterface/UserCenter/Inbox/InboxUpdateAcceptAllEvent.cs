namespace ZALVETIA.Common.UserInterface.UserCenter.Inbox
{
    /// <summary>
    /// Sent when the inbox's accept-all row counted down one pending invite and stays shown.
    /// </summary>
    public class InboxUpdateAcceptAllEvent
    {
    }
}
