/*
 * iOS variant of the shared context builder, supplying only the vendor identifier, which is read
 * without GetSafe. Its constructor takes the advertising provider before the device provider and
 * reorders them for the base class.
 */
using ClientLibraries.Common.Logger;

namespace UserService.Authentication.Ios
{
    public class IosAuthenticationContextProvider : AuthenticationContextProvider<IIosDeviceInfoProvider, IIosAuthenticationContext>
    {
        public IosAuthenticationContextProvider(IDeviceGuidProvider deviceGuidProvider, IAdvertisingIdProvider advertisingIdProvider, IIosDeviceInfoProvider deviceInfoProvider, ILogger logger)
            : base(deviceGuidProvider, deviceInfoProvider, advertisingIdProvider, logger)
        { }

        protected override IIosAuthenticationContext CreatePlatformAuthenticationContext()
        {
            var identifierForVendor =  _deviceInfoProvider.GetVendorIdentifier();
            return new IosAuthenticationContext{ IdForVendor = identifierForVendor};
        }
    }
}
