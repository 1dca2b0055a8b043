/*
 * Decorates the default purchase facade so that each of its four calls first makes sure the
 * purchase service is authorized for the current session. Each override fetches the session token.
 * If the token differs from the one last authorized, the override gets a Pras token from the API
 * service, authorizes the purchase service with its auth token, records the session and publishes
 * an event. Only then does it delegate to the base implementation.
 */
namespace Melretix.PaymentFlow.EPayments
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using InAppPurchases.EPayments;
    using Melretix.Metronome.Abstractions;
    using Melretix.Payments.EPayments;
    using Melretix.PaymentFlow.EPayments.Instrumentation;
    using Melretix.PaymentFlow.Exceptions;
    using Melretix.PaymentFlow.Models;

    public class EPaymentsPurchaseServiceFacade<TPurchase> : DefaultPurchaseServiceFacade<TPurchase> where TPurchase : EPaymentsPurchase
    {
        private readonly IEPaymentsApiService _ePaymentsApiService;
        private readonly Func<Task<string>> _getSessionTokenFunc;
        private readonly IEPaymentsPurchaseService<TPurchase> _purchaseService;
        /// <summary>
        /// Session token of the last successful authorization; it stays null until a refresh
        /// succeeds.
        /// </summary>
        private string _sessionToken;

        public EPaymentsPurchaseServiceFacade(IEPaymentsPurchaseService<TPurchase> purchaseService, Func<Task<string>> getSessionTokenFunc, IEPaymentsApiService ePaymentsApiService) : base(purchaseService)
        {
            _purchaseService = purchaseService;
            _getSessionTokenFunc = getSessionTokenFunc;
            _ePaymentsApiService = ePaymentsApiService;
        }

        public override async Task<bool> EnsureInitialized()
        {
            await RefreshAuthTokenIfSessionChangedAsync().ConfigureAwait(false);
            return await base.EnsureInitialized();
        }

        public override async Task<TPurchase> PurchaseProduct(PaymentRequestInfo paymentRequestInfo)
        {
            await RefreshAuthTokenIfSessionChangedAsync().ConfigureAwait(false);
            return await base.PurchaseProduct(paymentRequestInfo);
        }

        public override async Task<List<TPurchase>> GetRecoverablePurchases()
        {
            await RefreshAuthTokenIfSessionChangedAsync().ConfigureAwait(false);
            return await base.GetRecoverablePurchases();
        }

        public override async Task<bool> FulfillPurchase(TPurchase purchase)
        {
            await RefreshAuthTokenIfSessionChangedAsync().ConfigureAwait(false);
            return await base.FulfillPurchase(purchase);
        }

        private async Task RefreshAuthTokenIfSessionChangedAsync()
        {
            var sessionToken = await _getSessionTokenFunc().ConfigureAwait(false);

            // A matching token skips the network round trip. If the function returns null before
            // any success, that null equals the initial value and no authorization is done.
            if (sessionToken == _sessionToken)
            {
                return;
            }

            try
            {
                var prasToken = await _ePaymentsApiService.GetPrasTokenAsync(default).ConfigureAwait(false);

                await _purchaseService.AuthorizeAsync(prasToken.AuthToken);

                // The token is recorded only after AuthorizeAsync completes, so a failed
                // authorization leaves the old value and the next call tries again.
                _sessionToken = sessionToken;

                MetronomeManager.Publish(new EPaymentsPrasAuthTokenUpdatedEvent());
            }
            catch (Exception e)
            {
                // Any failure, including cancellation raised by the calls above, is published with
                // its exception. It is then rethrown wrapped in
                // EPaymentsTokenRefreshFailedException, a PurchasingUnavailableException, so the
                // base call never runs.
                MetronomeManager.Publish(new EPaymentsPrasAuthTokenUpdateFailedEvent {Exception = e});

                throw new EPaymentsTokenRefreshFailedException(e);
            }
        }
    }
}
