/*
 * Runs the payment flows against PaymentsServer, a local fake that records the requests it
 * receives per path (read with To) and can be given replies per path with Answer. As the request
 * counts show, replies given to Answer are served in the order listed, and paths with no set reply
 * get the server's default answers. The EPayments tests use EPaymentsStore as the store: SetPaid
 * or SetPending sets how a purchase comes out, and GetPurchases shows the purchases the store
 * still holds. The last two tests use the internal-purchase flow and the payment-page service on
 * the same server.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Http.Tests;
using InAppPurchases;
using InAppPurchases.EPayments;
using Melretix.Api.Exceptions;
using Melretix.PaymentFlow;
using Melretix.PaymentFlow.EPayments;
using Melretix.PaymentFlow.Exceptions;
using Melretix.PaymentFlow.Ips;
using Melretix.PaymentFlow.Models;
using Melretix.Payments;
using Telrania.Http;
using Telrania.Serialization.NewtonsoftJson;
using static Payments.Tests.PaymentsServer;

namespace Payments.Tests
{
    public class PaymentFlowTests : IDisposable
    {
        /// <summary>
        /// The EPayments endpoint that receives the store's signed purchase data.
        /// </summary>
        private const string Update = "/epayments-api/public/transaction/update";
        /// <summary>
        /// The endpoint that opens a transaction before the store is asked to charge.
        /// </summary>
        private const string Create = "/transaction-service/public/transaction/create";

        private readonly PaymentsServer _server = new PaymentsServer();
        private readonly EPaymentsStore _store = new EPaymentsStore();
        private readonly IHttpService _http = new NetHttpServiceBuilder().Build();
        private readonly IPaymentFlowService _flow;

        public PaymentFlowTests()
        {
            // The last argument supplies the session token for each call; it always returns
            // "session-1".
            _flow = EPaymentsPaymentFlowService<EPaymentsPurchase>.CreateService(
                _store, _server.Url, _http, new JsonDtoFormatter(), () => Task.FromResult("session-1"));
        }

        /// <summary>
        /// 7 is the page attribute id sent when creating the transaction, and "coins" is the
        /// product name the store sells.
        /// </summary>
        private static ProductInfo Coins => new ProductInfo(7, "coins");

        [Fact]
        public async Task A_paid_purchase_runs_the_whole_flow_and_updates_the_transaction()
        {
            // Without this, the store leaves the purchase unpaid, as the cancelled test shows.
            _store.SetPaid("coins");

            var result = await _flow.PurchaseAsync(Coins, CancellationToken.None);

            Assert.Equal(PurchaseState.PurchaseCompleted, result.State);
            Assert.Equal(Ticket, result.PaymentTransaction.TransactionTicket);
            // The bundle, and 5000 of sku 100 in it, come from the server's default transaction
            // reply.
            Assert.Equal(5000, result.PaymentTransaction.Bundles.Single(b => b.SkuId == 100).Quantity);
            // The flow fetched a token from the server and handed it to the store before
            // purchasing.
            Assert.Equal("pras-1", _store.AuthenticationToken);
            Assert.Equal("7", Form(Assert.Single(_server.To(Create)).Body)["pageAttributeId"]);
            var update = Form(Assert.Single(_server.To(Update)).Body);
            var held = Assert.Single(await _store.GetPurchases());
            // The update carries the store's own purchase data and signature, the ticket 42,
            // recovery false and payment method 22.
            Assert.Equal((held.PurchaseData, held.PurchaseSignature, "42", "false", "22"),
                (update["signedData"], update["signature"], update["transactionTicket"], update["recovery"], update["paymentMethodId"]));
            Assert.Single(_server.To("/transaction-service/public/transaction/42/status"));

            // The result of Acknowledged is not awaited, so the test waits until the state changes
            // before checking the acknowledge request and the emptied store.
            _flow.Acknowledged(result);

            await Eventually(() => result.State == PurchaseState.AlreadyAcknowledged);
            Assert.Single(_server.To("/transaction-service/public/transaction/42/client/acknowledge"));
            Assert.Empty(await _store.GetPurchases());
        }

        [Fact]
        public async Task An_unpaid_purchase_ends_cancelled_and_cancels_the_transaction()
        {
            // The store was never set to paid, so the flow reports a user cancel.
            var result = await _flow.PurchaseAsync(Coins, CancellationToken.None);

            Assert.Equal(PurchaseState.CancelledByUser, result.State);
            // Only a completed purchase can be acknowledged.
            Assert.Throws<ArgumentException>(() => _flow.Acknowledged(result));
            // The cancel request is sent after PurchaseAsync returns, so the test waits until
            // exactly one has arrived.
            await Eventually(() => _server.To("/transaction-service/public/transaction/status/cancel").Count == 1);
            var cancel = Form(_server.To("/transaction-service/public/transaction/status/cancel")[0].Body);
            // The cancel names the ticket and reason id 1, and no update is ever sent.
            Assert.Equal(("42", "1"), (cancel["transactionTicket"], cancel["clientCancelReasonId"]));
            Assert.Empty(_server.To(Update));
        }

        [Fact]
        public async Task A_pending_purchase_is_recovered_once_paid()
        {
            _store.SetPending("coins");

            // A pending purchase throws, with the ticket of the transaction already created.
            var pending = await Assert.ThrowsAsync<PurchaseIsPendingException>(() => _flow.PurchaseAsync(Coins, CancellationToken.None));
            Assert.Equal(Ticket, pending.TransactionTicket);
            // While the store still reports it pending, it is not offered for recovery.
            Assert.Empty(await _flow.GetRecoverablePurchasesAsync());

            _store.SetPaid("coins");
            _server.Answer(Update, Status("OK"));
            // Once paid, it shows up as a consumable recovery for "coins".
            var recoverable = Assert.Single(await _flow.GetRecoverablePurchasesAsync());
            Assert.Equal(("coins", ProductType.Consumable), (recoverable.MobileProductName, recoverable.ProductType));

            var result = await _flow.RecoverPurchaseAsync(recoverable, CancellationToken.None);

            Assert.Equal(PurchaseState.PurchaseCompleted, result.State);
            Assert.Equal(Ticket, result.PaymentTransaction.TransactionTicket);
            var update = Form(Assert.Single(_server.To(Update)).Body);
            Assert.Equal("true", update["recovery"]);
            // A recovery update sets recovery to true and sends no transaction ticket.
            Assert.False(update.ContainsKey("transactionTicket"));
        }

        [Fact]
        public async Task A_refused_transaction_is_not_bought_and_an_unavailable_one_is_asked_for_again()
        {
            _store.SetPaid("coins");
            _server.Answer(Create, Result("{\"status\":\"TRANSACTION_REJECTED\"}"));

            var refused = await Assert.ThrowsAsync<TransactionNotCreatedException>(() => _flow.PurchaseAsync(Coins, CancellationToken.None));
            // A rejected create keeps its status and page attribute id, and the store is never
            // charged.
            Assert.Equal(("TRANSACTION_REJECTED", 7L), (refused.Status, refused.PageAttributeId));
            Assert.Empty(await _store.GetPurchases());

            // PURCHASE_UNAVAILABLE is followed by another create, which gets OK. Three creates in
            // total: the rejected one plus these two.
            _server.Answer(Create, Result("{\"status\":\"PURCHASE_UNAVAILABLE\"}"), Result("{\"status\":\"OK\",\"transactionTicket\":42}"));

            var result = await _flow.PurchaseAsync(Coins, CancellationToken.None);

            Assert.Equal(PurchaseState.PurchaseCompleted, result.State);
            Assert.Equal(3, _server.To(Create).Count);
        }

        [Fact]
        public async Task A_purchase_the_server_refuses_stays_recoverable_and_cannot_be_bought_again()
        {
            _store.SetPaid("coins");
            _server.Answer(Update, Status("RECEIPT_VALIDATION_FAILED"));

            // A failed receipt check throws with the server's status and cannot be recovered by
            // retrying.
            var failed = await Assert.ThrowsAsync<PaymentTransactionFailedException>(() => _flow.PurchaseAsync(Coins, CancellationToken.None));

            Assert.Equal("RECEIPT_VALIDATION_FAILED", failed.TransactionStatus);
            Assert.False(failed.CanRecover);
            // The purchase still sits in the recovery list.
            Assert.Single(await _flow.GetRecoverablePurchasesAsync());
            // Buying it again is forbidden before any create: only the first create was sent.
            await Assert.ThrowsAsync<PurchaseForbiddenException>(() => _flow.PurchaseAsync(Coins, CancellationToken.None));
            Assert.Single(_server.To(Create));
        }

        [Fact]
        public async Task A_server_error_on_update_leaves_the_transaction_incomplete()
        {
            _store.SetPaid("coins");
            _server.Answer(Update, TestServer.Reply(500, "down"));

            // A server error on update leaves the transaction incomplete, with the status code in
            // the message.
            var e = await Assert.ThrowsAsync<TransactionIncompleteException>(() => _flow.PurchaseAsync(Coins, CancellationToken.None));

            Assert.Contains("Status code: 500", e.Message);
            // Because the update failed, the transaction status is never asked for.
            Assert.Empty(_server.To("/transaction-service/public/transaction/42/status"));
        }

        [Fact]
        public async Task No_store_token_makes_purchasing_unavailable()
        {
            // A token reply whose result is empty makes the token refresh fail.
            _server.Answer("/epayments-api/public/pras-token", TestServer.Reply(200, "{\"result\":{}}"));

            await Assert.ThrowsAsync<EPaymentsTokenRefreshFailedException>(() => _flow.PurchaseAsync(Coins, CancellationToken.None));

            // The store is then marked unable to pay, and no transaction is created.
            Assert.False(_store.CanMakePayments);
            Assert.Empty(_server.To(Create));
        }

        [Fact]
        public async Task An_internal_purchase_the_server_rejects_leaves_the_recovery_list()
        {
            var ips = new IpsPaymentFlowService(_server.Url, _http, new JsonDtoFormatter());
            // The first update gets 400 and the second OK, in that order.
            _server.Answer("/ips-api/public/v2/transaction/update", TestServer.Reply(400, "{}"), Status("OK"));

            await Assert.ThrowsAsync<TransactionIncompleteException>(() => ips.PurchaseAsync(Coins, CancellationToken.None));
            // After the rejected update, nothing is left to recover.
            Assert.Empty(await ips.GetRecoverablePurchasesAsync());

            var result = await ips.PurchaseAsync(Coins, CancellationToken.None);

            Assert.Equal(PurchaseState.PurchaseCompleted, result.State);
            // This flow sends the ticket in the update's query string.
            Assert.Equal("transactionTicket=42", _server.To("/ips-api/public/v2/transaction/update")[1].Path.Split('?')[1]);
        }

        [Fact]
        public async Task A_payment_page_is_read_and_a_bad_configuration_refused()
        {
            // The page service's base URL is derived from the server URL.
            var pages = new PaymentPageApiService(PaymentsServicesConfiguration.GetPaymentPageServiceUrl(_server.Url), _http, new JsonDtoFormatter());
            _server.Answer("/payment-page-service/public/page", TestServer.Reply(200,
                "{\"pageId\":5,\"options\":[{\"optionId\":1,\"cost\":4.99,\"mobileProductName\":\"coins\",\"pageAttributeId\":7,\"bundle\":[{\"skuId\":100}]}]}"),
                TestServer.Reply(400, "{}"));

            // Two ids become repeated pageIds query parameters.
            var page = await pages.GetPaymentPageByIdsAsync(new[] { 5, 6 }, CancellationToken.None);

            var option = Assert.Single(page.options);
            Assert.Equal((5, "coins", 7L, 100), (page.pageId, option.mobileProductName, option.pageAttributeId, option.bundle[0].skuId));
            Assert.Equal("pageIds=5&pageIds=6", _server.To("/payment-page-service/public/page")[0].Path.Split('?')[1]);
            // The queued 400 reply turns into an ApiResponseException with a fixed message about
            // invalid configurations.
            var e = await Assert.ThrowsAsync<ApiResponseException>(() => pages.GetPaymentPageByIdAsync(5, true, CancellationToken.None));
            Assert.Equal("Cannot resolve payment page due to invalid configurations", e.Message);
            // Asking for one page with restore sends pageId and restore=true as the query.
            Assert.Equal("pageId=5&restore=true", _server.To("/payment-page-service/public/page")[1].Path.Split('?')[1]);
        }

        public void Dispose()
        {
            // Both the fake server and the HTTP service belong to this test instance.
            _server.Dispose();
            _http.Dispose();
        }
    }
}
