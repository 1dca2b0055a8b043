/*
 * Runs store purchases from request to fulfilment and recovers purchases left unfinished. Buy
 * creates a payment through the factory and holds it in the payment context for the whole main
 * flow. The flow then runs an unfulfilled-product check, the store purchase, verification and
 * fulfilment, recording errors and warnings on the payment rather than throwing. Local storage
 * keeps each successfully bought payment until verification settles it. The recovery methods
 * rebuild payments from that storage and the store's current purchases, then verify and fulfil
 * them again. Events and the observer report outcomes, and two store events are forwarded from
 * construction until Dispose.
 */
using System;
using System.Linq;
using XLog;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using InAppPurchases.Extensions;

namespace InAppPurchases
{
    public class PaymentService<TPurchase, TExtra> : IPaymentService<TExtra> where TPurchase : Purchase where TExtra : class, new()
    {
        /// <summary>
        /// The context is told which payment the main flow or a recovery flow is working on; every
        /// Capture call below is paired with a Release in a finally block.
        /// </summary>
        readonly PaymentContext<TPurchase, TExtra> _paymentContext;
        readonly IPurchaseService<TPurchase> _purchaseService;
        readonly IPaymentFactory<TPurchase, TExtra> _paymentFactory;
        readonly IPaymentStorage<TPurchase, TExtra> _paymentStorage;
        readonly IPaymentVerifier<TPurchase, TExtra> _paymentVerifier;
        readonly IPaymentObserver<TPurchase, TExtra> _paymentObserver;

        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers doesn't throw
        /// a NullReferenceException. RequestingRecovery is raised with true when the main flow ends
        /// needing a retry, and with false when the store restores a purchase.
        /// </summary>
        public event RequestingRecoveryDelegate RequestingRecovery = e => { };
        public event Action<IPayment<TExtra>> Purchased = e => { };
        public event Action<IPayment<TExtra>> PurchaseFailed = e => { };
        public event Action<IPayment<TExtra>> PurchaseRecoveryStarted = e => { };
        public event Action<IPayment<TExtra>> PurchaseRecovered = e => { };
        public event Action<IPayment<TExtra>> PurchaseRecoverFailed = e => { };
        public event Action<string> PurchaseRequested = e => { };

        /// <summary>
        /// Shares the "Payments" logger name with the storage extensions, so both write to the same
        /// log channel.
        /// </summary>
        static readonly Logger Log = LogManager.Default.GetLogger("Payments");

        #region Construction

        public PaymentService(IPurchaseService<TPurchase> purchaseService, PaymentContext<TPurchase, TExtra> paymentContext,
            IPaymentFactory<TPurchase, TExtra> paymentFactory, IPaymentStorage<TPurchase, TExtra> paymentStorage, IPaymentVerifier<TPurchase, TExtra> paymentVerifier,
            IPaymentObserver<TPurchase, TExtra> paymentObserver)
        {
            _paymentContext = paymentContext;
            _purchaseService = purchaseService;
            _paymentFactory = paymentFactory;
            _paymentStorage = paymentStorage;
            _paymentVerifier = paymentVerifier;
            _paymentObserver = paymentObserver;

            // While these handlers are attached, the purchase service keeps a reference to this
            // instance; Dispose is the only place they are removed.
            _purchaseService.PurchaseRestored += OnPurchaseRestored;
            _purchaseService.PurchaseRequested += OnPurchaseRequested;
        }

        #endregion

        #region IPaymentService

        public PurchaseType PurchaseType { get { return _purchaseService.PurchaseType; } }
        public bool CanMakePayments { get { return _purchaseService.CanMakePayments; } }

        /// <summary>
        /// Skips store initialization when payments can already be made; otherwise returns the
        /// store's own initialization result. Every public flow calls this first.
        /// </summary>
        public async Task<bool> Initialize()
        {
            if (_purchaseService.CanMakePayments)
                return true;

            return await _purchaseService.Initialize();
        }

        /// <summary>
        /// The store call is wrapped in a delegate so the shared private flow decides when it runs;
        /// the same extra goes both to the factory and to PurchaseWithExtra.
        /// </summary>
        public Task<IPayment<TExtra>> Buy(string productName, TExtra extra)
        {
            return Buy(productName, extra, p => _purchaseService.PurchaseWithExtra(p.ProductName, extra));
        }

        private async Task<IPayment<TExtra>> Buy(string productName, TExtra extra, Func<Payment<TPurchase, TExtra>, Task<TPurchase>> purchaseFunc)
        {
            var payment = _paymentFactory.Create(productName, extra);

            // A failed initialization only logs and, when a debugger is attached, breaks; the flow
            // still runs, and any resulting store failure is recorded on the payment as an error.
            if (!await Initialize())
            {
                Log.Info("Initialization failed.");

                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
            }

            // Capture happens before the try, so the finally runs Release only for a context that
            // was captured, including when RunMainFlow throws.
            _paymentContext.CaptureMainFlow(payment);
          
            try
            {
                await RunMainFlow(payment, purchaseFunc);
            }
            finally
            {
                _paymentContext.ReleaseMainFlow();
            }

            // The outcome is read from this same instance: Error, Warning, Purchase and
            // VerifyStatus show what happened.
            return payment;
        }

        /// <summary>
        /// Maps the check to one of four results: StoreNotInitialized when initialization fails,
        /// Failed when the store call throws, otherwise Available or NotAvailable. Exceptions from
        /// the store call never reach the caller.
        /// </summary>
        public async Task<ProductAvailabilityResult> IsAvailable(string productName)
        {
            ProductAvailabilityResult result;

            if (!await Initialize())
            {
                Log.Info("Initialization failed.");

                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();

                result = ProductAvailabilityResult.StoreNotInitialized;
            }
            else
            {
                try
                {
                    result = (await _purchaseService.IsAvailable(productName)) ? ProductAvailabilityResult.Available : ProductAvailabilityResult.NotAvailable;
                }
                catch (Exception e)
                {
                    Log.Warn("Failed to check product[" + productName + "] availability", e);
                    result = ProductAvailabilityResult.Failed;
                }
            }

            Log.Info($"Product[{productName}] availability result[{result}]");

            return result;
        }

        /// <summary>
        /// Recovers every stored payment together with every purchase the store reports; the result
        /// is true when at least one payment still needs another attempt.
        /// </summary>
        public Task<bool> RunRecovery(CancellationToken token)
        {
            return RunRecoveryInternal(token, GetAllPaymentsForRecovery);
        }

        /// <summary>
        /// The same recovery, limited to store purchases of one product; stored payments with no
        /// matching store purchase for it are not touched.
        /// </summary>
        public Task<bool> RunRecovery(string productName, CancellationToken token)
        {
            return RunRecoveryInternal(token, () => GetPaymentsForProduct(productName));
        }

        /// <summary>
        /// Only detaches the two store events; the injected collaborators are not disposed here.
        /// </summary>
        public void Dispose()
        {
            _purchaseService.PurchaseRestored -= OnPurchaseRestored;
            _purchaseService.PurchaseRequested -= OnPurchaseRequested;
        }

        #endregion

        #region Payment routine

        /// <summary>
        /// The unfulfilled check runs before the purchase, so a product still awaiting fulfilment
        /// is not bought again. Verification runs before fulfilment. The observer gets
        /// OnPaymentResult once on each of the three return paths.
        /// </summary>
        private async Task RunMainFlow(Payment<TPurchase, TExtra> payment, Func<Payment<TPurchase, TExtra>, Task<TPurchase>> purchaseFunc)
        {
            await EnsureProductFulfilled(payment);

            // Only ProductIsUnfulfilled can be set by the check; a check that throws leaves just a
            // warning, and the purchase goes ahead.
            if (payment.Error != PaymentError.None)
            {
                PurchaseFailed(payment);
                _paymentObserver.OnPaymentResult(payment);
                return;
            }

            await Purchase(payment, purchaseFunc);

            // A missing purchase, or any status other than Purchased, ends the flow here; Purchase
            // stored nothing in that case.
            if (payment.Purchase == null || payment.Purchase.Status != PurchaseStatus.Purchased)
            {
                PurchaseFailed(payment);
                _paymentObserver.OnPaymentResult(payment);
                return;
            }

            _paymentObserver.OnPaymentInProcess(payment);

            await Verify(payment);

            // Unrecoverable payments are still passed to Fulfill but raised as PurchaseFailed. Any
            // other status, such as NeedRetry after a verifier exception, skips fulfilment, stays
            // in storage and asks for a recovery run.
            if (payment.VerifyStatus == VerifyStatus.Verified)
            {
                await Fulfill(payment);
                Purchased(payment);
            }
            else if (payment.VerifyStatus == VerifyStatus.Unrecoverable)
            {
                await Fulfill(payment);
                PurchaseFailed(payment);
            }
            else // retry
            {
                PurchaseFailed(payment);
                RequestingRecovery(true);
            }

            _paymentObserver.OnPaymentResult(payment);
        }

        /// <summary>
        /// Recovery counterpart of the main flow for a payment already bought: it skips the
        /// unfulfilled check and the store purchase and resumes at verification. Verify keeps
        /// verified subscriptions in storage, so they are skipped here rather than verified and
        /// fulfilled on every run.
        /// </summary>
        private async Task RunRecoveryFlow(Payment<TPurchase, TExtra> payment)
        {
            if (payment.Purchase.SkuType == SkuType.Subscription && payment.VerifyStatus == VerifyStatus.Verified)
                return;

            // Purchases in any status other than Purchased are left untouched; their unchanged
            // VerifyStatus still feeds the retry result in RunRecoveryInternal.
            if (payment.Purchase.Status != PurchaseStatus.Purchased)
            {
                Log.Debug($"Skip recovery for [ProductName = '{payment.ProductName}'], [PurchaseStatus = '{payment.Purchase.Status}'.");
                return;
            }

            Log.Info("Recovery flow started [ProductName = '" + payment.ProductName + "'].");
            PurchaseRecoveryStarted(payment);
            // Errors from an earlier attempt are cleared, so the observer and events see only this
            // run's outcome.
            payment.Error = PaymentError.None;
            payment.ErrorDescription = null;

            _paymentObserver.OnPaymentInProcess(payment);

            await Verify(payment);

            // Any status other than Verified or Unrecoverable raises no event here; the caller
            // reads VerifyStatus to decide whether another attempt is needed.
            if (payment.VerifyStatus == VerifyStatus.Verified)
            {
                await Fulfill(payment);
                PurchaseRecovered(payment);
            }
            else if (payment.VerifyStatus == VerifyStatus.Unrecoverable)
            {
                await Fulfill(payment);
                PurchaseRecoverFailed(payment);
            }

            _paymentObserver.OnPaymentResult(payment);

            Log.Info("Recovery flow completed [ProductName = '" + payment.ProductName + "'].");
        }

        #endregion

        #region Handlers

        /// <summary>
        /// A restored purchase is not processed here; the service only asks its owner to run
        /// recovery, passing false.
        /// </summary>
        void OnPurchaseRestored(TPurchase purchase)
        {
            Log.Info($"Purchase restored [{purchase}].");
            RequestingRecovery(false);
        }

        void OnPurchaseRequested(string productName)
        {
            Log.Info("Purchase requestred [" + productName + "].");
            PurchaseRequested(productName);
        }

        #endregion

        #region Recovery

        /// <summary>
        /// Shared by both RunRecovery overloads. The delegate decides which payments to load; each
        /// payment is then marked as a recovery, captured in the context and run through the
        /// recovery flow one at a time. Returns false without loading anything when initialization
        /// fails.
        /// </summary>
        private async Task<bool> RunRecoveryInternal(CancellationToken token, Func<Task<List<Payment<TPurchase, TExtra>>>> getPaymentsFunc)
        {
            if (!await Initialize())
            {
                Log.Info("Initialization failed. Skipping recovery flow.");

                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();

                return false;
            }

            var payments = await getPaymentsFunc();

            var retry = false;

            foreach (var payment in payments)
            {
                // Cancellation is checked only between payments, so a payment already in progress
                // completes; a cancelled token makes the task throw OperationCanceledException
                // instead of returning.
                token.ThrowIfCancellationRequested();

                payment.IsRecovery = true;
                _paymentContext.CaptureRecoveryFlow(payment);

                try
                {
                    await RunRecoveryFlow(payment);
                }
                finally
                {
                    _paymentContext.ReleaseRecoveryFlow();
                }

                // Example: payments ending Verified, Unrecoverable and NeedRetry give true; a
                // skipped verified subscription keeps Verified and adds nothing.
                retry |= payment.VerifyStatus != VerifyStatus.Verified && payment.VerifyStatus != VerifyStatus.Unrecoverable;
            }

            Log.Info("Recovery flow completed.");

            return retry;
        }

        /// <summary>
        /// Builds the recovery list in two passes over store purchases and stored payments.
        /// Example: storage holds A (unverified) and a verified subscription B that the store no
        /// longer lists, while the store lists C with no stored payment. B is removed from storage,
        /// C gets a new stored payment, and the result is A and C.
        /// </summary>
        private async Task<List<Payment<TPurchase, TExtra>>> GetAllPaymentsForRecovery()
        {
            // get purchases
            var purchases = await _purchaseService.GetPurchases(SkuType.Undefined);
            Log.Info($"Found {purchases.Count} unfulfilled purchases and subscriptions to recover.");

            // get payments
            var payments = new List<Payment<TPurchase, TExtra>>(_paymentStorage.GetAll());
            Log.Info($"Found {payments.Count} payments in local storage.");

            // first pass -> remove old subscription payments if no matching subscription
            foreach (var payment in payments)
            {
                // Only verified subscription payments can be removed; every other stored payment
                // stays, whether or not the store still lists it.
                if (payment.Purchase.SkuType != SkuType.Subscription || payment.VerifyStatus != VerifyStatus.Verified)
                    continue;

                var hasMatch = false;
                foreach (var purchase in purchases)
                {
                    if (string.Equals(purchase.ProductName, payment.ProductName) && purchase.IsSame(payment.Purchase))
                    {
                        hasMatch = true;
                        break;
                    }
                }

                if (!hasMatch)
                {
                    Log.Info($"Does not have matching subscription for payment [ProductName = '{payment.ProductName}'].");
                    // The loop walks a list copied from GetAll, so removing from storage here does
                    // not disturb the iteration.
                    _paymentStorage.RemoveSafe(payment);
                }
            }

            // update update payments after first pass
            payments = new List<Payment<TPurchase, TExtra>>(_paymentStorage.GetAll());
            // Storage was read again just above, so payments removed in the first pass drop out of
            // the second.
            Log.Info($"Remains {payments.Count} payments in local storage after clearing old subscriptions.");

            // second pass -> try to match purchases and payments
            foreach (var purchase in purchases)
            {
                // A match needs both the same product name and IsSame on the purchase; the first
                // match wins.
                Payment<TPurchase, TExtra> match = null;
                foreach (var payment in payments)
                {
                    if (string.Equals(purchase.ProductName, payment.ProductName) && purchase.IsSame(payment.Purchase))
                    {
                        match = payment;
                        Log.Info($"Found matching payment for purchase [ProductName = '{purchase.ProductName}'].");
                        break;
                    }
                }

                if (match == null)
                {
                    Log.Info($"Could not find matching payment for purchase [ProductName = '{purchase.ProductName}']. Creating new payment.");
                    // A store purchase with no stored payment gets a fresh one. It is added to
                    // both the returned list and storage, so later purchases in this pass can also
                    // match it.
                    match = _paymentFactory.Create(purchase.ProductName, purchase);
                    payments.Add(match);
                    _paymentStorage.AddSafe(match);
                }
                else
                {
                    // A matched payment keeps its local state but takes the store's current
                    // purchase data.
                    match.Purchase.Update(purchase);
                }
            }

            return payments;
        }

        /// <summary>
        /// Unlike the full recovery, this returns only payments backed by a store purchase of
        /// productName. It matches stored payments the same way, but never prunes old
        /// subscriptions.
        /// </summary>
        private async Task<List<Payment<TPurchase, TExtra>>> GetPaymentsForProduct(string productName)
        {
            // The == comparison here and string.Equals below both compare names ordinally and
            // case-sensitively.
            var purchases = (await _purchaseService.GetPurchases(SkuType.Undefined)).Where(p => p.ProductName == productName);

            var storedPayments = new List<Payment<TPurchase, TExtra>>(_paymentStorage.GetAll());
            Log.Info($"Found {storedPayments.Count} payments in local storage.");

            var payments = new List<Payment<TPurchase, TExtra>>();

            foreach (var purchase in purchases)
            {
                // try to find matching payment to purchase
                Payment<TPurchase, TExtra> payment = storedPayments.FirstOrDefault(p => string.Equals(purchase.ProductName, p.ProductName) && purchase.IsSame(p.Purchase));

                // adding missing payment
                if (payment == null)
                {
                    Log.Info("Could not find cached payment for purchase. Creating new payment. Product=" + purchase.ProductName + ".");
                    var newPayment = _paymentFactory.Create(purchase.ProductName, purchase);
                    _paymentStorage.AddSafe(newPayment);
                    payment = newPayment;
                }
                else
                {
                    Log.Info("Found cached payment for purchase. Product=" + purchase.ProductName + ".");
                    payment.Purchase.Update(purchase);
                }

                payments.Add(payment);
            }

            Log.Info($"There are {payments.Count} payments for product {productName} to recover.");
            return payments;
        }

        #endregion

        #region Subflows

        /// <summary>
        /// If the store still reports the product as unfulfilled, the payment gets an error that
        /// stops the main flow. If the check itself throws, the payment only gets a warning with
        /// the exception type and message.
        /// </summary>
        private async Task EnsureProductFulfilled(Payment<TPurchase, TExtra> payment)
        {
            try
            {
                if (await _purchaseService.IsUnfulfilled(payment.ProductName))
                    payment.Error = PaymentError.ProductIsUnfulfilled;
            }
            catch (Exception e)
            {
                Log.Error("Failed to check if purchase is unfulfilled [ProductName = '" + payment.ProductName + "'].", e);
                payment.Warning = PaymentWarning.CheckIsFullfilledError;
                payment.WarningDescription = e.GetType().FullName + ": " + e.Message;
            }
        }

        /// <summary>
        /// Turns the store call's outcome into payment fields. A store-reported error becomes
        /// PurchaseServiceError with "Error: description" text, and an exception becomes
        /// PurchaseFailedWithException. Only a purchase with status Purchased is stored, stamped
        /// with the current UTC time in ticks, so recovery can find it if later steps fail.
        /// </summary>
        private async Task Purchase(Payment<TPurchase, TExtra> payment, Func<Payment<TPurchase, TExtra>, Task<TPurchase>> purchaseFunc)
        {
            try
            {
                var purchase = await purchaseFunc(payment);

                payment.Purchase = purchase;

                // A null result from purchaseFunc makes this line throw; the catch records
                // PurchaseFailedWithException, and payment.Purchase stays null.
                if (purchase.Error != PurchaseError.None)
                {
                    payment.Error = PaymentError.PurchaseServiceError;
                    var serviceErrorDescription = purchase.ErrorDescription;
                    payment.ErrorDescription = string.Format("{0}: {1}", purchase.Error, serviceErrorDescription);

                    Log.Error("Purchase failed [ProductName = '" + payment.ProductName + "']. " + serviceErrorDescription);
                }
            }
            catch (Exception e)
            {
                Log.Error("Purchase failed [ProductName = '" + payment.ProductName + "'].", e);
                payment.Error = PaymentError.PurchaseFailedWithException;
                payment.ErrorDescription = e.GetType().FullName + ": " + e.Message;
            }

            if (payment.Purchase != null && payment.Purchase.Status == PurchaseStatus.Purchased)
            {
                payment.PurchaseTimestamp = DateTime.UtcNow.Ticks;
                _paymentStorage.AddSafe(payment);
            }
        }

        /// <summary>
        /// The verifier sets VerifyStatus on the payment; an exception forces NeedRetry, with the
        /// exception recorded as the error. Settled payments are then removed from storage, except
        /// verified subscriptions, which the full recovery later prunes once the store stops
        /// listing them. Every other status is updated in storage and kept for a retry.
        /// </summary>
        private async Task Verify(Payment<TPurchase, TExtra> payment)
        {
            var verifier = _paymentVerifier;

            try
            {
                await verifier.Verify(payment);
            }
            catch (Exception e)
            {
                Log.Error("Failed to verify purchase [ProductName = '" + payment.ProductName + "'].", e);
                payment.VerifyStatus = VerifyStatus.NeedRetry;
                payment.Error = PaymentError.VerifyFailedWithException;
                payment.ErrorDescription = e.GetType().FullName + ": " + e.Message;
            }

            if (payment.VerifyStatus == VerifyStatus.Verified || payment.VerifyStatus == VerifyStatus.Unrecoverable)
            {
                if (payment.Purchase.SkuType == SkuType.Subscription && payment.VerifyStatus == VerifyStatus.Verified)
                {
                    _paymentStorage.UpdateSafe(payment);
                }
                else
                {
                    _paymentStorage.RemoveSafe(payment);
                }
            }
            else // retry
            {
                _paymentStorage.UpdateSafe(payment);
            }
        }

        /// <summary>
        /// Fulfilment problems never change Error or VerifyStatus; a false result or an exception
        /// only sets a warning, so a verified payment is still raised as Purchased.
        /// </summary>
        private async Task Fulfill(Payment<TPurchase, TExtra> payment)
        {
            try
            {
                if (!await _purchaseService.Fulfill(payment.Purchase))
                {
                    Log.Error($"Failed to fulfill purchase [{payment.Purchase}].");
                    payment.Warning = PaymentWarning.FulfillFailed;
                }
            }
            catch (Exception e)
            {
                Log.Error($"Failed to fulfill purchase [{payment.Purchase}]", e);
                payment.Warning = PaymentWarning.FulfillFailedWithException;
                payment.WarningDescription = e.GetType().FullName + ": " + e.Message;
            }
        }

        #endregion
    }
}
