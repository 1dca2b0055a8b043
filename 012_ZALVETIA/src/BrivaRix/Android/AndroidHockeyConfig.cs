/*
 * Supplies one fixed app identifier, picked from three constants, through a read-only property.
 */
namespace BrivaRix.Android
{
    public static class AndroidHockeyConfig
    {
        private const string HockeyAppId_CsDev = "HOCKEY_APP_ID_DEV";
        private const string HockeyAppId_BrivaRixAndroid = "HOCKEY_APP_ID_ANDROID";
        private const string HockeyAppId_CCMobileAutomationRuns = "HOCKEY_APP_ID_AUTOMATION";
        /// <summary>
        /// Every read returns the same Android constant, fixed at compile time.
        /// </summary>
        public static string HockeyAppId => HockeyAppId_BrivaRixAndroid;
    }
}
