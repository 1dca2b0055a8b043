/*
 * Device-info contract extended with GetUdid, which the Windows provider reads.
 */
namespace UserService.Authentication.Windows
{
    public interface IWindowsDeviceInfoProvider : IDeviceInfoProvider
    {
        string GetUdid();
    }
}
