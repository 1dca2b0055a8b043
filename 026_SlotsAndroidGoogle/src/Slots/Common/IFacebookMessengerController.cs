namespace Slots.Common
{
    /// <summary>
    /// Opens the Facebook Messenger app, or its store page where it is not installed.
    /// </summary>
    public interface IFacebookMessengerController
    {
        void OpenMessenger();
    }
}
