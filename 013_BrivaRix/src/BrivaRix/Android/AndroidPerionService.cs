/*
 * Adapts the Lightbox SDK singleton to PerionServiceBase, with each method gated by the
 * IsPerionEnabled flag in the global client settings. The constructor only captures the SDK
 * instance and the activity. The SDK itself is initialized later, in Initialize, using the
 * application context and the constant app key, and only while the flag is set.
 */
using Android.Content;
using Com.Perion.Lightbox;
using Slots.Common.AdExchange;
using Slots.Common.DeviceInfo;
using System.Collections.Generic;
using Android.OS;
using Evtero.Platform.Android;
using Slots.Common.Config;
using Slots.Common;
using Android.Gms.Common;

namespace BrivaRix.Android
{
    public class AndroidPerionService : PerionServiceBase
    {
        private LightboxOpenSDK _perion;
        private AndroidActivity _activity;

        private const string _appKey = "YOUR_PERION_APP_KEY";

        public AndroidPerionService(
            AndroidActivity activity,
            IKeyValueStorage keyValueStorage,
            IDeviceInfo deviceInfo,
            UserSettings userSettings,
            DynamicConfig dynamicConfig,
            GlobalClientSettings globalClientSetting)
            : base(keyValueStorage, deviceInfo, userSettings, dynamicConfig, globalClientSetting)
        {
            _perion = LightboxOpenSDK.Instance;
            _activity = activity;
        }

        public override void Initialize()
        {
            // The flag is read on every call rather than cached, so the value in the settings at
            // call time decides whether the SDK is initialized.
            if (!_globalClientSettings.IsPerionEnabled)
            {
                return;
            }
            // Passes the application context of the activity to the SDK instead of the activity
            // itself.
            _perion.Initialize(_activity.ApplicationContext, _appKey);
        }

        public override void ReportInAppPurchaseWithCurrency(string currencyType, double amount, string productId, string title, string itemDescription)
        {
            if (!_globalClientSettings.IsPerionEnabled)
            {
                return;
            }
        }

        public override void LogEvent(string eventName, Dictionary<string, string> parameters)
        {
            if (!_globalClientSettings.IsPerionEnabled)
            {
                return;
            }
        }
    }
}
