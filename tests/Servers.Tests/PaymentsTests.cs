using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InAppPurchases;
using InAppPurchases.EPayments;
using Melretix.PaymentFlow;
using Melretix.PaymentFlow.EPayments;
using Melretix.PaymentFlow.Models;
using Melretix.Payments;
using StandIns;
using Telrania.Http;
using Telrania.Serialization.NewtonsoftJson;

namespace Servers.Tests
{
    public class PaymentsTests
    {
        [Fact]
        public async Task APagesOptionIsBoughtOnlyOncePaidAndAnUnpaidOneEndsCancelled()
        {
            await using var server = await PaymentsServer.StartAsync(0);
            // The tuple's 100 and 5000 come back as the bought bundle's SkuId and Quantity below.
            server.AddPage(5, 1, ("coins", 4.99, 100, 5000));
            using var http = new NetHttpServiceBuilder().Build();
            var page = await new PaymentPageApiService(PaymentsServicesConfiguration.GetPaymentPageServiceUrl(server.Url), http, new JsonDtoFormatter())
                .GetPaymentPageByIdAsync(5, false, CancellationToken.None);
            var option = Assert.Single(page.options);
            var store = new EPaymentsStore();
            var flow = EPaymentsPaymentFlowService<EPaymentsPurchase>.CreateService(store, server.Url, http, new JsonDtoFormatter(), () => Task.FromResult("session-1"));
            var product = new ProductInfo(option.pageAttributeId, option.mobileProductName);

            Assert.Equal(PurchaseState.CancelledByUser, (await flow.PurchaseAsync(product, CancellationToken.None)).State);

            // SetPaid takes the same "coins" name the option was added under.
            store.SetPaid("coins");
            var bought = await flow.PurchaseAsync(product, CancellationToken.None);
            Assert.Equal(PurchaseState.PurchaseCompleted, bought.State);
            Assert.Equal(5000, bought.PaymentTransaction.Bundles.Single(b => b.SkuId == 100).Quantity);
        }
    }
}
