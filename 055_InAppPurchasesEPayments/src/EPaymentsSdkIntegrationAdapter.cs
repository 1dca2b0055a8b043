/*
 * Builds the payment SDK and adapts the host's IEPaymentsSdkIntegration to the browser and
 * deep-link interfaces that the SDK constructor takes. CreateSdk is the only way to get an
 * instance. It passes the same adapter as both of those services, and settings built from the
 * integration with the authentication token added.
 */
using Melretix;
using System;

namespace InAppPurchases.EPayments
{
    using Telrania.Http;

    internal class EPaymentsSdkIntegrationAdapter : Telrania.Purchases.AppleDtc.IAppleDtcBrowser, Telrania.Purchases.AppleDtc.IAppleDtcDeepLinkService
    {
        private readonly IEPaymentsSdkIntegration _sdkIntegration;

        private EPaymentsSdkIntegrationAdapter(IEPaymentsSdkIntegration sdkIntegration)
        {
            _sdkIntegration = sdkIntegration;
        }

        /// <summary>
        /// Creates a new settings object from the integration's environment name, package name and
        /// widget URL on every call, so changes made to one result do not carry over to the next.
        /// </summary>
        public Telrania.Purchases.AppleDtc.AppleDtcSettings GetSettings() => new Telrania.Purchases.AppleDtc.AppleDtcSettings(_sdkIntegration.EnvironmentName, _sdkIntegration.PackageName, _sdkIntegration.EPaymentsWidgetUrl);

        public void OpenUrl(string url) => _sdkIntegration.OpenUrlInExternalBrowser(url);

        public string  DeepLinkUrlScheme => _sdkIntegration.DeepLinkUrlScheme;

        public string DeepLinkAddress => _sdkIntegration.DeepLinkAddress;

        /// <summary>
        /// Subscriptions are forwarded straight to the integration's EPaymentsDeeplinkReceived
        /// event, so the adapter keeps no handlers of its own.
        /// </summary>
        public event Action<string> DeepLinkActivated
        {
            add => _sdkIntegration.EPaymentsDeeplinkReceived += value;
            remove => _sdkIntegration.EPaymentsDeeplinkReceived -= value;
        }

        public static Telrania.Purchases.EPayments.IEPaymentsSdk CreateSdk(IEPaymentsSdkIntegration sdkIntegration, string authenticationToken)
        {
            var adapter = new EPaymentsSdkIntegrationAdapter(sdkIntegration);
            var settings = adapter.GetSettings();
            // The token is set on the settings before the SDK is constructed, so the SDK receives
            // it at creation.
            settings.AuthToken = authenticationToken;
            return new Telrania.Purchases.AppleDtc.AppleDtcSdk(sdkIntegration.HttpService, sdkIntegration.Formatter, adapter, adapter, settings);
        }
    }

}
