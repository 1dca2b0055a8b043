/*
 * Turns on an FPS instrumentation flag in user settings when an intent carries the extra
 * "enable-performance-monitoring" with the value "fps", compared case-insensitively. The flag is
 * only ever set to true here, never cleared.
 */
using System;
using Android.Content;
using Slots.Common.DeviceInfo;

namespace ZALVETIA.Android.Common
{
    public class AndroidPerformanceMonitoringIntentHandler
    {
        private readonly IKeyValueStorage _userSettings;

        private const string IntentKey = "enable-performance-monitoring";
        private const string IntentValue = "fps";

        private const string SettingsKey = "FpsConsoleInstrumentationEnabled";

        public AndroidPerformanceMonitoringIntentHandler(IKeyValueStorage userSettings)
        {
            _userSettings = userSettings;
        }

        public void HandleIntent(Intent intent)
        {
            // A null intent or an intent without extras leaves the settings unchanged.
            if (intent?.Extras == null)
                return;

            try
            {
                // If the key is present but its string value is null, Equals throws and the catch
                // leaves the settings unchanged.
                if (intent.Extras.ContainsKey(IntentKey) &&
                    intent.GetStringExtra(IntentKey).Equals(IntentValue, StringComparison.OrdinalIgnoreCase))
                    _userSettings.Put(SettingsKey, true);
            }
            catch
            {
                //ignore
            }
        }
    }
}
