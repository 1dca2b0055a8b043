/*
 * Exercises the time travel bonus payment flow against a local fake payments server and a fake
 * store. The constructor scripts the page reply. Flow() builds the page provider, facade and flow
 * over a real HTTP client aimed at that server. Each test drives GetPaymentPage or Buy and then
 * checks the requests the server recorded. The store's state, set with SetPaid or SetPending
 * before Buy, decides whether a purchase ends bought or cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero;
using Evtero.Platform.Null;
using Http.Tests;
using InAppPurchases.EPayments;
using Melretix.PaymentFlow.EPayments;
using Melretix.Payments;
using Payments.Tests;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Scene.Components;
using Telrania.Http;
using Telrania.Serialization.NewtonsoftJson;
using Xunit;
using ZALVETIA.Common.Model.Payment;
using ZALVETIA.Common.Model.TimeTravelBonus;
using ZALVETIA.Common.UserInterface.Overlay;
using static Payments.Tests.PaymentsServer;

namespace Lobby.Tests
{
    public class PaymentTests : IDisposable
    {
        /// <summary>
        /// The page provider maps TtbSpinsPurchase to this page type. It must equal pageTypeId in
        /// the scripted reply and the query the first test checks.
        /// </summary>
        private const int TtbSpinsPageType = 12;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own server, store and
        /// request log.
        /// </summary>
        private readonly PaymentsServer _server = new PaymentsServer();
        private readonly EPaymentsStore _store = new EPaymentsStore();
        private readonly NullPlatform _platform = new NullPlatform(new NullPlatformOptions());
        private readonly DefaultGame _game;

        public PaymentTests()
        {
            _game = new DefaultGame(_platform, 1);
            // Clears the current synchronization context, so the test's awaits resume without a
            // game loop having to process them.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // The scripted page has two options. The first is 1.99 with attribute 7, and the
            // second is 4.99 with attribute 8. Only the second carries additionalData, with
            // mgapEnabled true.
            _server.Answer("/payments/page", TestServer.Reply(200, "{\"pageId\":31,\"pageTypeId\":12,\"options\":[" +
                "{\"optionId\":1,\"cost\":1.99,\"mobileProductName\":\"ttb_spins_5\",\"pageAttributeId\":7,\"bundle\":[]}," +
                "{\"optionId\":2,\"cost\":4.99,\"mobileProductName\":\"ttb_spins_15\",\"pageAttributeId\":8,\"bundle\":[],\"additionalData\":{\"mgapEnabled\":true}}]}"));
        }

        /// <summary>The time travel bonus payment flow as the lobby joins it: pages and purchases through the payments services.</summary>
        private TtbPaymentFlow Flow()
        {
            // A real HTTP client, so every request actually reaches the test server and lands in
            // its log.
            IHttpService http = new NetHttpServiceBuilder().Build();
            var formatter = new JsonDtoFormatter();
            var pages = new PaymentPageProvider(new PaymentPageApiService(_server.Url + "/payments", http, formatter),
                new Dictionary<PaymentType, int> { { PaymentType.TtbSpinsPurchase, TtbSpinsPageType } }, null);
            // The session callback always yields the same fixed token. The facade shares _store,
            // so a test can set a product's result before buying.
            var facade = new PaymentFacade(EPaymentsPaymentFlowService<EPaymentsPurchase>.CreateService(
                _store, _server.Url, http, formatter, () => Task.FromResult("session-1")));
            return new TtbPaymentFlow(facade, new LoadingOverlayController(_game, new ComponentManager(_game)), null, null, pages);
        }

        [Fact]
        public async Task TimeTravelBonusPageListsItsOffersAndAnUnpaidPurchaseEndsCancelled()
        {
            var flow = Flow();

            var info = await flow.GetPaymentPage(PaymentType.TtbSpinsPurchase);

            // The numeric pageId 31 in the JSON comes back as the string "31".
            Assert.Equal("31", info.PaymentPage.PaymentPageId);
            Assert.Equal(new[] { ("ttb_spins_5", 7L, 1.99), ("ttb_spins_15", 8L, 4.99) },
                info.CurrencyInfos.Select(o => (o.mobileProductName, o.pageAttributeId, o.cost)));
            // The first option has no additionalData, so its mgapEnabled stays false.
            Assert.Equal(new[] { false, true }, info.PaymentPage.GetCurrencyInfos<CoinsCurrencyInfo>().Select(o => o.mgapEnabled));
            Assert.Contains("pageTypeId=12", Assert.Single(_server.To("/payments/page")).Path);

            // Index 1 picks the second option, with attribute 8. Nothing was set on the store, so
            // the purchase is not paid.
            var bought = await flow.Buy(null, PaymentType.TtbSpinsPurchase, null, 1);

            Assert.False(bought);
            Assert.Equal("8", Form(Assert.Single(_server.To("/transaction-service/public/transaction/create")).Body)["pageAttributeId"]);
            // Cancellation happens after Buy has returned, so it is polled for rather than
            // asserted at once.
            await Eventually(() => _server.To("/transaction-service/public/transaction/status/cancel").Count == 1);
            Assert.Empty(_server.To("/epayments-api/public/transaction/update"));
            // Buy reused the page already loaded; the server still saw only one page request.
            Assert.Single(_server.To("/payments/page"));
        }

        [Fact]
        public async Task APaidPurchaseIsAcknowledgedAndAHeldOneCountsAsBought()
        {
            var flow = Flow();
            // ttb_spins_5 is the first option's product, and Buy with no index buys that option
            // (attribute 7).
            _store.SetPaid("ttb_spins_5");

            Assert.True(await flow.Buy(null, PaymentType.TtbSpinsPurchase, null));

            // The acknowledgement also arrives after Buy returns, so it is polled for.
            await Eventually(() => _server.To("/transaction-service/public/transaction/42/client/acknowledge").Count == 1);
            // A held (pending) purchase of the second product still makes Buy return true.
            _store.SetPending("ttb_spins_15");
            Assert.True(await flow.Buy(null, PaymentType.TtbSpinsPurchase, null, 1));
            // Both create requests are kept in order: attribute 7 from the first purchase, then 8
            // from the second.
            Assert.Equal(new[] { "7", "8" }, _server.To("/transaction-service/public/transaction/create").Select(r => Form(r.Body)["pageAttributeId"]));
        }

        public void Dispose()
        {
            _server.Dispose();
            _game.Dispose();
            _platform.Dispose();
        }
    }
}
