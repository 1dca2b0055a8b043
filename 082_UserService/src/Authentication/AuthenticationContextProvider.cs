/*
 * Builds a device authentication context once and caches it for platform subclasses. The subclass
 * creates the platform object, the advertising id lookup starts, and the common device values are
 * read synchronously, each through GetSafe. The advertising id is then awaited and every value is
 * copied onto the platform object. The cache is the only shared state, and it is set only after a
 * build completes, so a failed build leaves it null and the next call tries again.
 */
using System;
using System.Threading.Tasks;
using ClientLibraries.Common.Logger;
using UserService.Authentication.Android;
using UserService.Authentication.Ios;
using UserService.Authentication.Windows;
using ILogger = ClientLibraries.Common.Logger.ILogger;

namespace UserService.Authentication
{
    public abstract class AuthenticationContextProvider<TDeviceInfoProvider, TAuthenticationContext> : IAuthenticationContextProvider<TAuthenticationContext>
        where TDeviceInfoProvider : IDeviceInfoProvider
        where TAuthenticationContext : class, IAuthenticationContext
    {
        private readonly IDeviceGuidProvider _deviceGuidProvider;
        private readonly IAdvertisingIdProvider _advertisingIdProvider;
        private readonly ILogger _logger;

        protected readonly TDeviceInfoProvider _deviceInfoProvider;
        /// <summary>
        /// Null until the first successful build; protected so subclasses can read it.
        /// </summary>
        protected TAuthenticationContext _authenticationContext;

        public AuthenticationContextProvider(IDeviceGuidProvider deviceGuidProvider, TDeviceInfoProvider deviceInfoProvider, IAdvertisingIdProvider advertisingIdProvider, ILogger logger)
        {
            _deviceGuidProvider = deviceGuidProvider;
            _deviceInfoProvider = deviceInfoProvider;
            _advertisingIdProvider = advertisingIdProvider;
            _logger = logger;
        }

        /// <summary>
        /// The ?? returns the cached instance without starting a build; only a completed build
        /// stores a result.
        /// </summary>
        public async Task<TAuthenticationContext> GetAuthenticationContextAsync()
        {
            return _authenticationContext ?? (_authenticationContext = await CreateAuthenticationContext());
        }

        /// <summary>
        /// Turns any exception from a getter into a logged error plus default(T), so one unreadable
        /// value does not stop the build. For example, a throwing GetCarrier leaves Carrier null,
        /// and a throwing IsWifiNetwork yields false, so Wifi becomes false, not null.
        /// </summary>
        protected T GetSafe<T>(Func<T> parameterProvider, string parameterName)
        {
            try
            {
                return parameterProvider.Invoke();
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, $"Failed to get {parameterName}. Reason: {ex.Message}");
            }

            return default(T);
        }

        private async Task<TAuthenticationContext> CreateAuthenticationContext()
        {
            var platformContext = CreatePlatformAuthenticationContext();
            // The lookup starts before the synchronous reads so that it overlaps them, and it is
            // awaited only after them; a failure here is not logged by GetSafe but reaches the
            // caller.
            var advertisingIdTask = _advertisingIdProvider.GetAdvertisingIdAsync();
            // nameof only supplies the parameter name that appears in the error log.
            var osName = GetSafe(_deviceInfoProvider.GetOsName, nameof(AuthenticationParameters.OsName));
            var osVersion = GetSafe(_deviceInfoProvider.GetOsVersion, nameof(AuthenticationParameters.OsVersion));
            var deviceGuid = GetSafe(_deviceGuidProvider.GetDeviceGuid, nameof(AuthenticationParameters.DeviceGuid));
            var deviceManufacturerName = GetSafe(_deviceInfoProvider.GetManufacturer, nameof(AuthenticationParameters.DeviceManufacturerName));
            var deviceModelName = GetSafe(_deviceInfoProvider.GetModel, nameof(AuthenticationParameters.DeviceModelName));
            var deviceName = GetSafe(_deviceInfoProvider.GetName, nameof(AuthenticationParameters.DeviceName));
            var isWifiNetwork = GetSafe(_deviceInfoProvider.IsWifiNetwork, nameof(AuthenticationParameters.IsWifiNetwork));
            var carrier = GetSafe(_deviceInfoProvider.GetCarrier, nameof(AuthenticationParameters.Carrier));
            var openUdid = GetSafe(_deviceInfoProvider.GetOpenUdid, nameof(AuthenticationParameters.OpenUdid));
            var advertisingId = await advertisingIdTask;

            // Every value is gathered before any is assigned, so an exception above leaves the
            // platform object unfilled and uncached.
            platformContext.OsName = osName;
            platformContext.OsVersion = osVersion;
            platformContext.DeviceModelName = deviceModelName;
            platformContext.DeviceManufacturerName = deviceManufacturerName;
            platformContext.Guid = deviceGuid;
            platformContext.DeviceName = deviceName;
            platformContext.Wifi = isWifiNetwork;
            platformContext.Carrier = carrier;
            platformContext.OpenUdid = openUdid;
            platformContext.IdForAdvertiser = advertisingId;

            return platformContext;
        }

        protected abstract TAuthenticationContext CreatePlatformAuthenticationContext();
    }
}
