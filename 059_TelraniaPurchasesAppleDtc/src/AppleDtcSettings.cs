/*
 * Configuration the SDK requires: environment name, package name, checkout URL and user auth
 * token. Only AuthToken is settable after construction, and AppleDtcSdk rejects any of the four
 * being empty.
 */
namespace Telrania.Purchases.AppleDtc
{
    public class AppleDtcSettings
    {
        public string AuthToken { get; set; }
        public string EnvName { get; }
        public string PackageName { get; }
        public string EPaymentsUrl { get; }

        public AppleDtcSettings(string envName, string packageName, string ePaymentsUrl)
        {
            EnvName = envName;
            PackageName = packageName;
            EPaymentsUrl = ePaymentsUrl;
        }
    }
}
