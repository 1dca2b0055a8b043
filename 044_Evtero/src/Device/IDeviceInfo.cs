/*
 * Reports platform facts: OS family, language code, total memory, manufacturer, model and whether
 * it runs on a simulator.
 */
namespace Evtero.Device
{
    public interface IDeviceInfo
    {
        OSFamily OsFamily { get; }
        string GetLanguage639Code();
        ulong TotalMemory { get; }
        string Manufacturer { get; }
        string Model { get; }
        bool Simulator { get; }

    }
}
