/*
 * Builds the web context directly instead of through the shared base class. The OS name and
 * version come from the web device info and the GUID from the device GUID provider, and the first
 * result is cached.
 */
using System.Threading.Tasks;
using ClientLibraries.Common.Logger;

namespace UserService.Authentication.Web
{
    public class WebAuthenticationContextProvider : IAuthenticationContextProvider<IWebAuthenticationContext>
    {
        private readonly IDeviceGuidProvider _deviceGuidProvider;
        private readonly ILogger _logger;
        private readonly IWebDeviceInfoProvider _deviceInfoProvider;
        private WebAuthenticationContext _authenticationContext;

        public WebAuthenticationContextProvider(IDeviceGuidProvider deviceGuidProvider, IWebDeviceInfoProvider deviceInfoProvider, ILogger logger)
        {
            _deviceGuidProvider = deviceGuidProvider;
            _deviceInfoProvider = deviceInfoProvider;
            _logger = logger;
        }

        public async Task<IWebAuthenticationContext> GetAuthenticationContextAsync()
        {
            return _authenticationContext ?? (_authenticationContext = await CreateAuthenticationContext());
        }

        /// <summary>
        /// Runs synchronously and wraps its result with Task.FromResult. No read is guarded, so an
        /// exception from any of them propagates and the cache stays null.
        /// </summary>
        private Task<WebAuthenticationContext> CreateAuthenticationContext()
        {
            var authenticationContext = new WebAuthenticationContext
            {
                OsName = _deviceInfoProvider.OsName,
                OsVersion = _deviceInfoProvider.OsVersion,
                Guid = _deviceGuidProvider.GetDeviceGuid(),
            };
            return Task.FromResult(authenticationContext);
        }
    }
}
