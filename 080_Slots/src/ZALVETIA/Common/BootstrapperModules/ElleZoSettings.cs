using System;
using ElleZo;
using Slots.Common.Config;

namespace ZALVETIA.Common.BootstrapperModules
{
    /// <summary>
    /// ElleZo endpoints and session rules, read from the dynamic config's "ellezo" keys; the session
    /// store name, safety gap and timeout have fixed values.
    /// </summary>
    public class ElleZoSettings : IElleZoSettings
    {
        private readonly IDynamicConfig _dynamicConfig;

        public ElleZoSettings(IDynamicConfig dynamicConfig)
        {
            _dynamicConfig = dynamicConfig;
        }

        public string BaseUrl => _dynamicConfig.GetValue<string>("ellezo:base_url");

        public string CustomPageUrl => _dynamicConfig.GetValue<string>("ellezo:custom_page_url");

        public string RefreshTokenUrl => _dynamicConfig.GetValue<string>("ellezo:refresh_token_url");

        public string ClientId => _dynamicConfig.GetValue<string>("ellezo:client_id");

        public string Platform => "android";

        public string Language => _dynamicConfig.GetValueSafe<string>("ellezo:language") ?? "en";

        public string StorageId => "ElleZoSession";

        public TimeSpan AccessTokenSafetyGap => TimeSpan.FromMinutes(5);

        public bool UseRefreshOnEachSilentAuthentication => _dynamicConfig.GetValueSafe<bool>("ellezo:refresh_on_each_silent_authentication");

        public TimeSpan Timeout => TimeSpan.FromSeconds(30);
    }
}
