namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// The platform the game runs on, as the device info and the bootstrapper report it.
    /// </summary>
    public enum PlatformType
    {
        Android,
        PlatformAndroidHandset
    }
}
