using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Payments;
using Slots.Common.Lobby.Model.Payments;
using ZALVETIA.Common.UserInterface;
using ZALVETIA.Common.UserInterface.Factory;

namespace ZALVETIA.Common.Model.Payment
{
    /// <summary>
    /// Fetches a payment type's page from the payments service by the page type that the game's
    /// settings give it.
    /// </summary>
    public class PaymentPageProvider : IPaymentPageProvider
    {
        private readonly IPaymentPageApiService _paymentPageApiService;
        private readonly IReadOnlyDictionary<PaymentType, int> _pageTypeIds;
        private readonly IScreenFactory _screenFactory;

        public PaymentPageProvider(IPaymentPageApiService paymentPageApiService, IReadOnlyDictionary<PaymentType, int> pageTypeIds, IScreenFactory screenFactory)
        {
            _paymentPageApiService = paymentPageApiService;
            _pageTypeIds = pageTypeIds;
            _screenFactory = screenFactory;
        }

        public async Task<IPaymentPage> GetPaymentPageSilentAsync(PaymentType paymentType, CancellationToken token)
        {
            var page = await _paymentPageApiService.GetPaymentPageByTypeAsync(_pageTypeIds[paymentType], token);
            return new PaymentPage(page);
        }

        /// <summary>
        /// A page that can't be had shows the customer support popup on the screen, then fails.
        /// </summary>
        public async Task<IPaymentPage> GetPaymentPage(PaymentType paymentType, IViewContext screen)
        {
            try
            {
                return await GetPaymentPageSilentAsync(paymentType, CancellationToken.None);
            }
            catch (Exception exception) when (!(exception is OperationCanceledException))
            {
                var popup = await _screenFactory.CustomerSupportPopup();
                await screen.ShowModalPopupV3Async(popup, CancellationToken.None);
                throw;
            }
        }
    }
}
