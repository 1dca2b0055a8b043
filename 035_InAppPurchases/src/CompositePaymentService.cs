/*
 * Presents two payment services as one, preferring the main service and switching for good to the
 * fallback once the main one fails to produce a purchase or a recovery. Events are subscribed on
 * both inner services, so handlers hear from whichever one fires. Initialization runs once and is
 * shared: Buy and IsAvailable await it before routing. The _fallbackMode flag is the shared state.
 * Buy or the per-product RunRecovery set it to true, nothing in this class sets it back, and the
 * mode-dependent members follow the fallback from then on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace InAppPurchases
{
    public class CompositePaymentService<TExtra> : IPaymentService<TExtra>
        where TExtra : class, new()
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("Payments");

        private readonly IPaymentService<TExtra> _mainPaymentService;
        private readonly IPaymentService<TExtra> _fallbackPaymentService;

        /// <summary>
        /// Cached initialization task. It is null until Initialize is first called, after which
        /// every caller awaits the same task instead of initializing the inner services again.
        /// </summary>
        private Task<bool> _initializeTask;
        /// <summary>
        /// Starts false and is set to true only by Buy and the per-product RunRecovery. It selects
        /// the service used by PaymentService, PurchaseType and the per-product recovery.
        /// </summary>
        private bool _fallbackMode;

        private IPaymentService<TExtra> PaymentService => _fallbackMode
            ? _fallbackPaymentService
            : _mainPaymentService;

        public CompositePaymentService(
            IPaymentService<TExtra> mainPaymentService,
            IPaymentService<TExtra> fallbackPaymentService)
        {
            _mainPaymentService = mainPaymentService;
            _fallbackPaymentService = fallbackPaymentService;
        }

        public PurchaseType PurchaseType => _fallbackMode
            ? _fallbackPaymentService.PurchaseType
            : _mainPaymentService.PurchaseType;

        /// <summary>
        /// True when either service can take payments, whatever the current mode, so the fallback
        /// counts even before any switch has happened.
        /// </summary>
        public bool CanMakePayments => _mainPaymentService.CanMakePayments ||
                                       _fallbackPaymentService.CanMakePayments;

        /// <summary>
        /// Each event accessor adds or removes the handler on both inner services, so a handler
        /// hears from either one. Removal must pass the same delegate to detach it from both.
        /// </summary>
        public event RequestingRecoveryDelegate RequestingRecovery
        {
            add
            {
                _mainPaymentService.RequestingRecovery += value;
                _fallbackPaymentService.RequestingRecovery += value;
            }
            remove
            {
                _mainPaymentService.RequestingRecovery -= value;
                _fallbackPaymentService.RequestingRecovery -= value;
            }
        }

        public event Action<IPayment<TExtra>> Purchased
        {
            add
            {
                _mainPaymentService.Purchased += value;
                _fallbackPaymentService.Purchased += value;
            }
            remove
            {
                _mainPaymentService.Purchased -= value;
                _fallbackPaymentService.Purchased -= value;
            }
        }

        public event Action<IPayment<TExtra>> PurchaseFailed
        {
            add
            {
                _mainPaymentService.PurchaseFailed += value;
                _fallbackPaymentService.PurchaseFailed += value;
            }
            remove
            {
                _mainPaymentService.PurchaseFailed -= value;
                _fallbackPaymentService.PurchaseFailed -= value;
            }
        }

        public event Action<IPayment<TExtra>> PurchaseRecoveryStarted
        {
            add
            {
                _mainPaymentService.PurchaseRecoveryStarted += value;
                _fallbackPaymentService.PurchaseRecoveryStarted += value;
            }
            remove
            {
                _mainPaymentService.PurchaseRecoveryStarted -= value;
                _fallbackPaymentService.PurchaseRecoveryStarted -= value;
            }
        }

        public event Action<IPayment<TExtra>> PurchaseRecovered
        {
            add
            {
                _mainPaymentService.PurchaseRecovered += value;
                _fallbackPaymentService.PurchaseRecovered += value;
            }
            remove
            {
                _mainPaymentService.PurchaseRecovered -= value;
                _fallbackPaymentService.PurchaseRecovered -= value;
            }
        }

        public event Action<IPayment<TExtra>> PurchaseRecoverFailed
        {
            add
            {
                _mainPaymentService.PurchaseRecoverFailed += value;
                _fallbackPaymentService.PurchaseRecoverFailed += value;
            }
            remove
            {
                _mainPaymentService.PurchaseRecoverFailed -= value;
                _fallbackPaymentService.PurchaseRecoverFailed -= value;
            }
        }

        public event Action<string> PurchaseRequested
        {
            add
            {
                _mainPaymentService.PurchaseRequested += value;
                _fallbackPaymentService.PurchaseRequested += value;
            }
            remove
            {
                _mainPaymentService.PurchaseRequested -= value;
                _fallbackPaymentService.PurchaseRequested -= value;
            }
        }

        public Task<bool> Initialize()
        {
            return _initializeTask = _initializeTask ?? InitializeInternal();
        }

        private async Task<bool> InitializeInternal()
        {
            // The inner services are initialized one after the other, main first, and both are
            // always awaited.
            var result = await _mainPaymentService.Initialize(); 
            // The combined result is true when either succeeds. For example, main false and
            // fallback true gives true.
            result |= await _fallbackPaymentService.Initialize();
            return result;
        }

        public async Task<IPayment<TExtra>> Buy(string productName, TExtra extra)
        {
            // Passes the inner Buy calls as delegates, so the private overload holds the
            // main-then-fallback routing.
            return await Buy(productName,
                extra,
                (p, e) => _mainPaymentService.Buy(p, e),
                (p, e) => _fallbackPaymentService.Buy(p, e));
        }

        private async Task<IPayment<TExtra>> Buy(string productName,
            TExtra extra,
            Func<string, TExtra, Task<IPayment<TExtra>>> mainPaymentServiceBuyFunc,
            Func<string, TExtra, Task<IPayment<TExtra>>> fallbackPaymentServiceBuyFunc)
        {
            await Initialize();

            // Once in fallback mode, the main service is skipped and the call goes straight to the
            // fallback.
            if (!_fallbackMode)
            {
                var payment = await mainPaymentServiceBuyFunc(productName, extra);
                // A payment without a Purchase counts as the main service being unavailable. The
                // mode switches and the same product and extra are tried on the fallback within
                // this call. A payment with a Purchase is returned as is.
                if (payment.Purchase == null)
                {
                    Log.Info("Main payment service not available. Switching to fallback payment service.");
                    _fallbackMode = true;
                }
                else
                {
                    return payment;
                }
            }

            return await fallbackPaymentServiceBuyFunc(productName, extra);
        }

        public async Task<bool> RunRecovery(CancellationToken token)
        {
            // Both services are always asked to recover, main first, whatever the mode. The result
            // is true if either call returned true.
            var res1 = await _mainPaymentService.RunRecovery(token);
            var res2 = await _fallbackPaymentService.RunRecovery(token);

            return res1 || res2;
        }

        public async Task<bool> RunRecovery(string productName, CancellationToken token)
        {
            // In fallback mode only the fallback is asked.
            if (_fallbackMode) return await _fallbackPaymentService.RunRecovery(productName, token);

            // A false result from the main service flips the composite into fallback mode for all
            // later calls, then the fallback is asked about the same product.
            if (await _mainPaymentService.RunRecovery(productName, token)) return true;

            Log.Info("Main PaymentService cannot process recovery. Switching to fallback PaymentService.");
            _fallbackMode = true;

            return await _fallbackPaymentService.RunRecovery(productName, token);
        }

        public async Task<ProductAvailabilityResult> IsAvailable(string productName)
        {
            await Initialize();
            // Routed through PaymentService, so the answer comes from whichever service the
            // current mode selects.
            return await PaymentService.IsAvailable(productName);
        }

        public void Dispose()
        {
            // Both inner services are disposed together with the composite.
            _mainPaymentService.Dispose();
            _fallbackPaymentService.Dispose();
        }
    }
}
