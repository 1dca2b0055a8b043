namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// The kind of device, for the hardware and for the resources build.
    /// </summary>
    public enum DeviceType
    {
        Phone,
        Tablet
    }
}
