using Slots.Common.Config;
using Slots.Common.DeviceInfo;

namespace Slots.Common.Notifications.Remote
{
    /// <summary>
    /// The push service's keys: its SDK's API key and the messaging sender's id.
    /// </summary>
    public interface IPushNotificationSettings
    {
        string ApiSdkKey { get; }

        string SenderId { get; }
    }

    /// <summary>
    /// The push service's keys, read from the dynamic config under the names a platform gives.
    /// </summary>
    public class PushNotificationSettings : IPushNotificationSettings
    {
        protected readonly UserSettings UserSettings;
        private readonly IDynamicConfig _dynamicConfig;
        private readonly string _apiSdkKeyName;
        private readonly string _senderIdName;

        public PushNotificationSettings(UserSettings userSettings, IDynamicConfig dynamicConfig, string apiSdkKeyName, string senderIdName)
        {
            UserSettings = userSettings;
            _dynamicConfig = dynamicConfig;
            _apiSdkKeyName = apiSdkKeyName;
            _senderIdName = senderIdName;
        }

        public string ApiSdkKey => _dynamicConfig.GetValueSafe<string>(_apiSdkKeyName);

        public string SenderId => _dynamicConfig.GetValueSafe<string>(_senderIdName);
    }

    /// <summary>
    /// Who the push service knows the player as (the alias it sends pushes to).
    /// </summary>
    public class PushUserInfo
    {
        public string Alias { get; set; }
    }
}
