namespace Slots.Common.Notifications.Remote
{
    /// <summary>
    /// Reports the push service's registration of the device.
    /// </summary>
    public interface IPushNotificationAnalytics
    {
        void PushTokenRegistered(string token);
    }
}
