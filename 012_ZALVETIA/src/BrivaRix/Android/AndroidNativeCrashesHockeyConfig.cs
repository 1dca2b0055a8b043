/*
 * Mirrors the class above with its own set of three identifier constants, exposing only one of
 * them through a read-only property.
 */
namespace BrivaRix.Android
{
    public static class AndroidNativeCrashesHockeyConfig
    {
        private const string HockeyAppId_CsDev = "NATIVE_HOCKEY_APP_ID_DEV";
        private const string HockeyAppId_BrivaRixAndroid = "NATIVE_HOCKEY_APP_ID_ANDROID";
        private const string HockeyAppId_CCMobileAutomationRuns = "NATIVE_HOCKEY_APP_ID_AUTOMATION";
        /// <summary>
        /// Every read returns the Android native constant.
        /// </summary>
        public static string HockeyAppId => HockeyAppId_BrivaRixAndroid;
    }
}
