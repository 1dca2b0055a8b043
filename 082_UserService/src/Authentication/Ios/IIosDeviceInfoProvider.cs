/*
 * Device-info contract extended with the vendor identifier read by the iOS provider.
 */
namespace UserService.Authentication.Ios
{
    public interface IIosDeviceInfoProvider : IDeviceInfoProvider
    {
        string GetVendorIdentifier();
    }
}
