// Stand-in for the AdWords conversion-tracking SDK, an ad service that is not rebuilt: the
// install receiver keeps the install referrer that the store's broadcast carries in the app's
// preferences, as the SDK does before it reports the install; conversions are kept on the device
// as the SDK queues its pings (it sends none here, nor automated usage reports).
using System.Collections.Generic;
using Android.Content;

namespace Com.Google.Ads.Conversiontracking
{
    public class InstallReceiver : BroadcastReceiver
    {
        const string Preferences = "google_conversion_tracking";
        const string ReferrerKey = "referrer";

        public override void OnReceive(Context context, Intent intent)
        {
            var referrer = intent.GetStringExtra(ReferrerKey);
            if (referrer != null)
                context.GetSharedPreferences(Preferences, FileCreationMode.Private).Edit().PutString(ReferrerKey, referrer).Apply();
        }

        /// <summary>The install referrer that the receiver kept; null before the store's broadcast.</summary>
        public static string Referrer(Context context) => context.GetSharedPreferences(Preferences, FileCreationMode.Private).GetString(ReferrerKey, null);
    }

    public static class AdWordsAutomatedUsageReporter
    {
        /// <summary>The stand-in reports no automated usage, so there is nothing to switch off.</summary>
        public static void DisableAutomatedUsageReporting(Context context, string conversionId) { }
    }

    public static class AdWordsConversionReporter
    {
        static readonly List<(string conversionId, string label, string value, bool repeatable)> reports = new List<(string, string, string, bool)>();

        /// <summary>The conversions reported, oldest first.</summary>
        public static IReadOnlyList<(string conversionId, string label, string value, bool repeatable)> Reports
        {
            get { lock (reports) return reports.ToArray(); }
        }

        public static void ReportWithConversionId(Context context, string conversionId, string label, string value, bool repeatable)
        {
            lock (reports) {
                if (!repeatable && reports.Exists(r => r.conversionId == conversionId && r.label == label))
                    return;
                reports.Add((conversionId, label, value, repeatable));
            }
        }
    }
}
