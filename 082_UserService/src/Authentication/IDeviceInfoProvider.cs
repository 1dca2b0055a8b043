/*
 * Synchronous device reads; the shared builder wraps each in GetSafe, so any of them may throw
 * without stopping the build.
 */
namespace UserService.Authentication
{
    public interface IDeviceInfoProvider
    {
        string GetManufacturer();
        string GetModel();
        string GetName();
        string GetOsName();
        string GetOsVersion();
        string GetCarrier();
        string GetOpenUdid();
        bool IsWifiNetwork();
    }
}
