/*
 * Common device fields that AuthenticationContextProvider writes while building a context. Setters
 * are needed because the platform object is created first and filled afterwards.
 */
namespace UserService.Authentication
{
    public interface IAuthenticationContext
    {
        string IdForAdvertiser { get; set; }
        string Guid { get; set; }
        string DeviceManufacturerName { get; set; }
        string DeviceModelName { get; set; }
        string DeviceName { get; set; }
        string OsName { get; set; }
        string OsVersion { get; set; }
        string Carrier { get; set; }
        string OpenUdid { get; set; }
        bool? Wifi { get; set; }
    }
}
