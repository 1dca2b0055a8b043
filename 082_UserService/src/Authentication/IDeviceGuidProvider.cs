/*
 * Returns the device GUID string, which DeviceGuidProvider keeps in persistent storage.
 */
namespace UserService.Authentication
{
    public interface IDeviceGuidProvider
    {
        string GetDeviceGuid();
    }
}
