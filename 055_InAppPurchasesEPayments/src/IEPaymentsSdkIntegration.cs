/*
 * Lists what the host app supplies to the payment service: the locale, deep-link and environment
 * settings, HTTP and serialization services, a way to open URLs in an external browser, a
 * deep-link event, and an async authentication-token fetch that Initialize awaits.
 */
using System;
using System.Threading.Tasks;

namespace InAppPurchases.EPayments
{
    using System.Threading;
    using Telrania.Http;
    using Telrania.Serialization;

    public interface IEPaymentsSdkIntegration
    {
        string Language { get; }
        string DeepLinkUrlScheme { get; }
        string DeepLinkAddress { get; }
        string EnvironmentName { get; }
        string PackageName { get; }
        string EPaymentsWidgetUrl { get; }
        IHttpService HttpService { get; }
        IDtoFormatter Formatter { get; }
        void OpenUrlInExternalBrowser(string url);
        event Action<string> EPaymentsDeeplinkReceived;
        Task<string> GetAuthenticationTokenAsync(CancellationToken token);
    }
}
