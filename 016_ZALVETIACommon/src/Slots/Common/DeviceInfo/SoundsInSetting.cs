namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// The sound setting of the device.
    /// </summary>
    public enum SoundsInSetting
    {
        Unknown,
        Enabled,
        Disabled
    }
}
