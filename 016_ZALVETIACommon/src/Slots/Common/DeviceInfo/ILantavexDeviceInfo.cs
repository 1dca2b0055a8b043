namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// What the game and its services read about the device and the installed application.
    /// </summary>
    public interface ILantavexDeviceInfo
    {
        string ApplicationVersion { get; }

        string UserServicePlatform { get; }

        string MarketType { get; }

        string DeviceUniqueIdentifier { get; }

        string MacAddress { get; }

        long RamTotal { get; }

        long RamAvailable { get; }

        long RamUsageByApp { get; }

        bool IsPortraitOrientationSupported { get; }

        string GetAdvertisingId();
    }
}
