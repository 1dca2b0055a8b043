/*
 * Android variant of the shared context builder: it supplies only the Android identifier and
 * leaves every common device field to the base class.
 */
using ClientLibraries.Common.Logger;

namespace UserService.Authentication.Android
{
    public class AndroidAuthenticationContextProvider : AuthenticationContextProvider<IAndroidDeviceInfoProvider, IAndroidAuthenticationContext>
    {
        public AndroidAuthenticationContextProvider(IDeviceGuidProvider deviceGuidProvider, IAndroidDeviceInfoProvider androidDeviceInfoProvider, IAdvertisingIdProvider advertisingIdProvider, ILogger logger) 
            : base(deviceGuidProvider, androidDeviceInfoProvider, advertisingIdProvider, logger)
        { }

        /// <summary>
        /// The base class calls this first, and not through GetSafe, so an exception from
        /// GetAndroidId propagates out of GetAuthenticationContextAsync and nothing is cached.
        /// </summary>
        protected override IAndroidAuthenticationContext CreatePlatformAuthenticationContext()
        {
            var androidId = _deviceInfoProvider.GetAndroidId();
            return new AndroidAuthenticationContext{ AndroidId = androidId};
        }
    }
}
