/*
 * Device info that reports an unknown OS family, an empty language code, manufacturer and model,
 * zero total memory, and not a simulator.
 */
namespace Evtero.Device.NullDevice
{
    public class NullDeviceInfo : IDeviceInfo
    {
        public OSFamily OsFamily => OSFamily.Unknown;

        public string GetLanguage639Code() => string.Empty;

        public ulong TotalMemory => 0;
        public string Manufacturer => string.Empty;
        public string Model => string.Empty;
        public bool Simulator => false;
    }
}
