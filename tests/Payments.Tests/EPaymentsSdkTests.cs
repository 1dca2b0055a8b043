/*
 * Tests EPaymentsPurchaseService with this test class serving as its SDK integration, so the
 * service's calls to open a browser page and fetch a token land in this class.
 * OpenUrlInExternalBrowser parses the page query, records it and at once raises
 * EPaymentsDeeplinkReceived with the link that _paymentPage builds from that page. This makes the
 * browser round trip synchronous. Each test must set _paymentPage before it calls Purchase.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using InAppPurchases;
using InAppPurchases.EPayments;
using Telrania.Http;
using Telrania.Serialization;
using Telrania.Serialization.NewtonsoftJson;

namespace Payments.Tests
{
    /// <summary>
    /// The ePayments store as the game hands it in: the payment page opens in the browser and its
    /// answer comes back as a deep link, here the test's own.
    /// </summary>
    public class EPaymentsSdkTests : IEPaymentsSdkIntegration, IDisposable
    {
        /// <summary>
        /// Holds every page opened, as its query fields, so tests can assert what the service sent.
        /// </summary>
        private readonly List<Dictionary<string, string>> _openedPages = new List<Dictionary<string, string>>();
        private readonly EPaymentsPurchaseService<Extra> _service;
        /// <summary>
        /// Set by each test; it takes the opened page's fields and returns the deep link the
        /// service receives back.
        /// </summary>
        private Func<Dictionary<string, string>, string> _paymentPage;

        public EPaymentsSdkTests()
        {
            _service = new EPaymentsPurchaseService<Extra>(this);
        }

        public class Extra : IEPaymentsPurchaseExtra
        {
            public string AppTransactionId { get; set; }
        }

        /// <summary>
        /// appTxnId matches the AppTransactionId the first test passes.
        /// </summary>
        private const string PurchaseData = "{\"orderId\":\"o1\",\"productId\":\"gems\",\"purchaseToken\":\"tok-1\",\"appTxnId\":\"tx-1\"}";

        /// <summary>
        /// Uses the same scheme and address this class reports, so the result starts with the
        /// returnURL the service puts on the page.
        /// </summary>
        private static string DeepLink(string query) => "slots://epayments?" + query;

        [Fact]
        public async Task A_purchase_paid_on_the_payment_page_comes_back_with_its_data()
        {
            // The correlationId is copied from the page so the service accepts the answer.
            // purchaseData is escaped because the JSON's quotes, braces and colons would otherwise
            // break the query.
            _paymentPage = page => DeepLink($"responseCode=0&correlationId={page["correlationId"]}" +
                $"&purchaseData={Uri.EscapeDataString(PurchaseData)}&purchaseDataSignature=sig-1");
            Assert.True(await _service.Initialize());

            var purchase = await _service.Purchase("gems", new Extra { AppTransactionId = "tx-1" });

            Assert.Equal(PurchaseStatus.Purchased, purchase.Status);
            // Token, order id, data and signature come out of the purchase data and the signature
            // field of the deep link.
            Assert.Equal(("gems", "tok-1", "o1", PurchaseData, "sig-1", SkuType.InApp),
                (purchase.ProductName, purchase.PurchaseToken, purchase.OrderId, purchase.PurchaseData, purchase.PurchaseSignature, purchase.SkuType));
            var page = Assert.Single(_openedPages);
            // The correlationId is the AppTransactionId, and appUid u1 is the userId inside the
            // token GetAuthenticationTokenAsync returns.
            Assert.Equal(("gems", "tx-1", "u1", "slots://epayments", "com.example.game"),
                (page["productId"], page["correlationId"], page["appUid"], page["returnURL"], page["packageName"]));
        }

        [Fact]
        public async Task A_cancelled_or_foreign_answer_leaves_the_purchase_unpaid()
        {
            // Purchasing before Initialize throws InvalidOperationException; once initialized,
            // omitting the Extra throws ArgumentException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _service.Purchase("gems", new Extra { AppTransactionId = "tx-1" }));
            await _service.Initialize();
            await Assert.ThrowsAsync<ArgumentException>(() => _service.Purchase("gems"));

            // responseCode 1 ends the purchase as UserCanceled.
            _paymentPage = page => DeepLink($"responseCode=1&correlationId={page["correlationId"]}");
            var cancelled = await _service.Purchase("gems", new Extra { AppTransactionId = "tx-1" });
            Assert.Equal(PurchaseStatus.UserCanceled, cancelled.Status);

            // responseCode 0 alone is not enough: a correlationId different from tx-2 makes the
            // purchase Failed, with no token.
            _paymentPage = page => DeepLink("responseCode=0&correlationId=someone-else");
            var foreign = await _service.Purchase("gems", new Extra { AppTransactionId = "tx-2" });
            Assert.Equal(PurchaseStatus.Failed, foreign.Status);
            Assert.Contains("different correlationId", foreign.ErrorDescription);
            Assert.Null(foreign.PurchaseToken);
        }

        public string Language => "en";
        public string DeepLinkUrlScheme => "slots";
        public string DeepLinkAddress => "epayments";
        public string EnvironmentName => "test";
        public string PackageName => "com.example.game";
        public string EPaymentsWidgetUrl => "http://127.0.0.1/pay";
        public IHttpService HttpService { get; } = new NetHttpServiceBuilder().Build();
        public IDtoFormatter Formatter { get; } = new JsonDtoFormatter();
        public event Action<string> EPaymentsDeeplinkReceived;

        /// <summary>
        /// Raises the deep link before returning, so the answer reaches the service while it is
        /// still inside its call to open the page.
        /// </summary>
        public void OpenUrlInExternalBrowser(string url)
        {
            var page = PaymentsServer.Form(new Uri(url).Query);
            _openedPages.Add(page);
            EPaymentsDeeplinkReceived?.Invoke(_paymentPage(page));
        }

        /// <summary>
        /// The token is the Base64 of a JSON object with userId u1, followed by "_sig".
        /// </summary>
        public Task<string> GetAuthenticationTokenAsync(CancellationToken token) =>
            Task.FromResult(Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"userId\":\"u1\"}")) + "_sig");

        /// <summary>
        /// Releases the HTTP service created for this instance.
        /// </summary>
        public void Dispose() => HttpService.Dispose();
    }
}
