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
        private const int TtbSpinsPageType = 12;

        private readonly PaymentsServer _server = new PaymentsServer();

        [Fact]
        public async Task TimeTravelBonusPageListsItsOffersAndAnUnpaidPurchaseEndsCancelled()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            _server.Answer("/payments/page", TestServer.Reply(200, "{\"pageId\":31,\"pageTypeId\":12,\"options\":[" +
                "{\"optionId\":1,\"cost\":1.99,\"mobileProductName\":\"ttb_spins_5\",\"pageAttributeId\":7,\"bundle\":[]}," +
                "{\"optionId\":2,\"cost\":4.99,\"mobileProductName\":\"ttb_spins_15\",\"pageAttributeId\":8,\"bundle\":[],\"additionalData\":{\"mgapEnabled\":true}}]}"));
            IHttpService http = new NetHttpServiceBuilder().Build();
            var formatter = new JsonDtoFormatter();
            var pages = new PaymentPageProvider(new PaymentPageApiService(_server.Url + "/payments", http, formatter),
                new Dictionary<PaymentType, int> { { PaymentType.TtbSpinsPurchase, TtbSpinsPageType } }, null);
            var store = new EPaymentsStore();
            var facade = new PaymentFacade(EPaymentsPaymentFlowService<EPaymentsPurchase>.CreateService(
                store, _server.Url, http, formatter, () => Task.FromResult("session-1")));
            var flow = new TtbPaymentFlow(facade, new LoadingOverlayController(game, new ComponentManager(game)), null, null, pages);

            var info = await flow.GetPaymentPage(PaymentType.TtbSpinsPurchase);

            Assert.Equal("31", info.PaymentPage.PaymentPageId);
            Assert.Equal(new[] { ("ttb_spins_5", 7L, 1.99), ("ttb_spins_15", 8L, 4.99) },
                info.CurrencyInfos.Select(o => (o.mobileProductName, o.pageAttributeId, o.cost)));
            Assert.Equal(new[] { false, true }, info.PaymentPage.GetCurrencyInfos<CoinsCurrencyInfo>().Select(o => o.mgapEnabled));
            Assert.Contains("pageTypeId=12", Assert.Single(_server.To("/payments/page")).Path);

            var bought = await flow.Buy(null, PaymentType.TtbSpinsPurchase, null, 1);

            Assert.False(bought);
            Assert.Equal("8", Form(Assert.Single(_server.To("/transaction-service/public/transaction/create")).Body)["pageAttributeId"]);
            await Eventually(() => _server.To("/transaction-service/public/transaction/status/cancel").Count == 1);
            Assert.Empty(_server.To("/epayments-api/public/transaction/update"));
            Assert.Single(_server.To("/payments/page"));
        }

        public void Dispose() => _server.Dispose();
    }
}
