namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// What the game reads about the device: its advertising id (null where there is none).
    /// </summary>
    public interface IDeviceInfo
    {
        string GetAdvertisingId();
    }
}
