/*
 * Windows variant of the shared context builder, contributing only the Udid. GetUdid is called
 * without GetSafe, so its failure aborts the whole build, while failures of the common reads are
 * only logged.
 */
using ClientLibraries.Common.Logger;

namespace UserService.Authentication.Windows
{
    public class WindowsAuthenticationContextProvider : AuthenticationContextProvider<IWindowsDeviceInfoProvider, IWindowsAuthenticationContext>
    {
        public WindowsAuthenticationContextProvider(IDeviceGuidProvider deviceGuidProvider, IAdvertisingIdProvider advertisingIdProvider, IWindowsDeviceInfoProvider windowsDeviceInfoProvider, ILogger logger)
            : base(deviceGuidProvider, windowsDeviceInfoProvider, advertisingIdProvider, logger)
        { }

        protected override IWindowsAuthenticationContext CreatePlatformAuthenticationContext()
        {
            return new WindowsAuthenticationContext(){ Udid = _deviceInfoProvider.GetUdid()};
        }
    }
}
