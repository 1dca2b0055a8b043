/*
 * Device-info contract extended with the identifier read by the Android provider.
 */
namespace UserService.Authentication.Android
{
    public interface IAndroidDeviceInfoProvider : IDeviceInfoProvider
    {
        string GetAndroidId();
    }
}
