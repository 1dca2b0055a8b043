/*
 * Tests a payment service over an EPayments store by making the test class itself the service's
 * factory, storage, verifier and observer. Each test can then set the verdict and read back what
 * was stored, which service events fired and which results the observer heard. Service wires those
 * roles and records each of the four outcome events as a word in _events. The first test drives
 * buys through cancel, retry, refusal and recovery; the second leaves recovery to a recovery
 * service; the third checks that a composite service falls back to a second store.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InAppPurchases;
using InAppPurchases.EPayments;

namespace Payments.Tests
{
    /// <summary>The payment service with the verifier, storage and factory that its caller hands in.</summary>
    public class PaymentServiceTests : IPaymentFactory<EPaymentsPurchase, PaymentServiceTests.Extra>,
        IPaymentStorage<EPaymentsPurchase, PaymentServiceTests.Extra>, IPaymentVerifier<EPaymentsPurchase, PaymentServiceTests.Extra>,
        IPaymentObserver<EPaymentsPurchase, PaymentServiceTests.Extra>
    {
        public class Extra
        {
        }

        /// <summary>
        /// Payments the service hands to storage; the tests expect it empty once a payment is
        /// fulfilled or was never paid.
        /// </summary>
        private readonly List<Payment<EPaymentsPurchase, Extra>> _stored = new List<Payment<EPaymentsPurchase, Extra>>();
        /// <summary>
        /// The status Verify stamps on every payment; a test changes it between buys to make the
        /// verifier ask for a retry or accept.
        /// </summary>
        private VerifyStatus _verdict = VerifyStatus.Verified;
        /// <summary>
        /// Event names in the order they fired, compared whole against expected sequences.
        /// </summary>
        private readonly List<string> _events = new List<string>();
        /// <summary>
        /// VerifyStatus of each payment passed to OnPaymentResult, in order.
        /// </summary>
        private readonly List<VerifyStatus> _told = new List<VerifyStatus>();

        private PaymentService<EPaymentsPurchase, Extra> Service(EPaymentsStore store)
        {
            // The same instance fills the factory, storage, verifier and observer roles, so all
            // test state lives in this class's fields.
            var service = new PaymentService<EPaymentsPurchase, Extra>(store, new PaymentContext<EPaymentsPurchase, Extra>(), this, this, this, this);
            service.Purchased += p => _events.Add("purchased");
            service.PurchaseFailed += p => _events.Add("failed");
            service.PurchaseRecovered += p => _events.Add("recovered");
            // The delay is ignored; only the fact that the service asked for recovery is recorded.
            service.RequestingRecovery += delay => _events.Add("recovery requested");
            return service;
        }

        private static EPaymentsStore AuthorizedStore()
        {
            var store = new EPaymentsStore();
            // Authorizes with a fixed token so buys can reach the store; the composite test gives
            // its main service a store made without this call.
            store.AuthorizeAsync("token");
            return store;
        }

        [Fact]
        public async Task A_payment_is_verified_then_fulfilled_and_one_left_for_retry_is_recovered()
        {
            var store = AuthorizedStore();
            var service = Service(store);

            // Nothing is marked paid yet, so the store reports a user cancel, the payment stays
            // unverified and nothing reaches storage.
            var unpaid = await service.Buy("coins", new Extra());
            Assert.Equal((PurchaseStatus.UserCanceled, VerifyStatus.NotVerified), (unpaid.Purchase.Status, unpaid.VerifyStatus));
            Assert.Empty(_stored);

            // From here the store sells coins, but the verifier answers NeedRetry. The payment
            // therefore stays both in storage and as a purchase the store still holds.
            store.SetPaid("coins");
            _verdict = VerifyStatus.NeedRetry;
            var retry = await service.Buy("coins", new Extra());
            Assert.Equal(VerifyStatus.NeedRetry, retry.VerifyStatus);
            Assert.Single(_stored);
            Assert.Single(await store.GetPurchases());

            // A second buy of the same product is refused while the first is still unfulfilled.
            var again = await service.Buy("coins", new Extra());
            Assert.Equal(PaymentError.ProductIsUnfulfilled, again.Error);

            _verdict = VerifyStatus.Verified;
            // With the verdict now Verified, recovery verifies the stored payment; the test
            // expects false from the call and then finds storage and store purchases empty.
            Assert.False(await service.RunRecovery(CancellationToken.None));

            Assert.Empty(_stored);
            Assert.Empty(await store.GetPurchases());
            // Expected mapping: the cancel fires failed, the retry verdict fires failed and then a
            // recovery request, the refused rebuy fires failed, and recovery fires recovered.
            Assert.Equal(new[] { "failed", "failed", "recovery requested", "failed", "recovered" }, _events);
            // The observer hears each payment's end: unpaid, left for retry, refused as unfulfilled, recovered.
            Assert.Equal(new[] { VerifyStatus.NotVerified, VerifyStatus.NeedRetry, VerifyStatus.NotVerified, VerifyStatus.Verified }, _told);
        }

        [Fact]
        public async Task A_pending_purchase_paid_later_is_recovered_by_the_recovery_service()
        {
            var store = AuthorizedStore();
            var service = Service(store);
            // The recovery service runs alongside the payment service for the whole test and is
            // disposed when it ends.
            using var recovery = new PaymentRecoveryService(service, new PaymentRecoverySettings(false, 0));
            store.SetPending("coins");

            // A pending store answer is not stored; the event list later shows it counted as
            // failed, followed by a recovery request.
            var pending = await service.Buy("coins", new Extra());
            Assert.Equal(PurchaseStatus.Pending, pending.Purchase.Status);
            Assert.Empty(_stored);

            // Once paid, the pending purchase is picked up in the background, so the test polls
            // for the recovered event instead of awaiting a call.
            store.SetPaid("coins");

            await PaymentsServer.Eventually(() => _events.Contains("recovered"));
            Assert.Equal(new[] { "failed", "recovery requested", "recovered" }, _events);
            Assert.Empty(await store.GetPurchases());
            Assert.Empty(_stored);
        }

        [Fact]
        public async Task The_composite_service_falls_back_when_the_main_store_cannot_sell()
        {
            var fallbackStore = AuthorizedStore();
            fallbackStore.SetPaid("coins");
            // The main service's store is never authorized, while the fallback store has coins
            // paid. Both services report to this class, so _events collects events from both.
            var composite = new CompositePaymentService<Extra>(Service(new EPaymentsStore()), Service(fallbackStore));

            var payment = await composite.Buy("coins", new Extra());

            Assert.Equal(PurchaseStatus.Purchased, payment.Purchase.Status);
            Assert.Equal(VerifyStatus.Verified, payment.VerifyStatus);
            // The main service's failure and the fallback's success land in the same list, in that
            // order.
            Assert.Equal(new[] { "failed", "purchased" }, _events);
            // After verification, no purchase is left in the fallback store.
            Assert.Empty(await fallbackStore.GetPurchases());
        }

        /// <summary>
        /// Nothing is recorded while a payment is in process; the tests check only results.
        /// </summary>
        public void OnPaymentInProcess(Payment<EPaymentsPurchase, Extra> payment)
        {
        }

        public void OnPaymentResult(Payment<EPaymentsPurchase, Extra> payment) => _told.Add(payment.VerifyStatus);

        /// <summary>
        /// Used for new buys; the payment carries the caller's extra.
        /// </summary>
        public Payment<EPaymentsPurchase, Extra> Create(string productName, Extra extra) => new Payment<EPaymentsPurchase, Extra>(productName, extra);

        /// <summary>
        /// Used for a purchase the store already holds; only product and purchase are known, so the
        /// payment gets a new empty Extra.
        /// </summary>
        public Payment<EPaymentsPurchase, Extra> Create(string productName, EPaymentsPurchase purchase) =>
            new Payment<EPaymentsPurchase, Extra>(productName, new Extra()) { Purchase = purchase };

        public void Add(Payment<EPaymentsPurchase, Extra> payment) => _stored.Add(payment);

        public void Update(Payment<EPaymentsPurchase, Extra> payment)
        {
            // Adds only payments not yet in the list, so updating a payment the service never
            // added still leaves it stored, and repeated updates add no duplicates.
            if (!_stored.Contains(payment))
                _stored.Add(payment);
        }

        public void Remove(Payment<EPaymentsPurchase, Extra> payment) => _stored.Remove(payment);

        public Payment<EPaymentsPurchase, Extra>[] GetAll() => _stored.ToArray();

        /// <summary>
        /// Completes synchronously; the verdict is whatever the test last set in _verdict.
        /// </summary>
        public Task Verify(Payment<EPaymentsPurchase, Extra> payment)
        {
            payment.VerifyStatus = _verdict;
            return Task.CompletedTask;
        }
    }
}
