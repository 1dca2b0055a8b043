/*
 * Supplies the operating system name and version as properties, not getter methods.
 */
namespace UserService.Authentication.Web
{
    public interface IWebDeviceInfoProvider
    {
        string OsName { get; }
        string OsVersion { get; }
    }
}
