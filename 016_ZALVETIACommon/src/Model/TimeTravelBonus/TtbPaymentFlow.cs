/*
 * Runs Ttb purchases. GetPaymentPage loads the payment page and its Ttb currency infos under a
 * global loading overlay and caches the result per payment type for this object's lifetime. Buy
 * reuses that cache, buys the chosen currency info through the payment facade and maps the outcome
 * to a bool. When the error is an exception, Buy shows a customer-support popup first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Payment;
using ZALVETIA.Common.UserInterface;
using ZALVETIA.Common.UserInterface.Factory;
using ZALVETIA.Common.UserInterface.Overlay;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;
using Slots.Common.PaymentsV2;

namespace ZALVETIA.Common.Model.TimeTravelBonus
{
	public class TtbPaymentFlow
	{
		private readonly IPaymentFacade _paymentFacade;
		private readonly ILoadingOverlayController _loadingOverlayManager;
		private readonly IViewContext _screen;
		private readonly IScreenFactory _screenFactory;
		private readonly IPaymentPageProvider _paymentPageProvider;

		/// <summary>
		/// Only successful loads are stored. A page without a usable currency info returns null and
		/// is fetched again on the next call.
		/// </summary>
		private readonly Dictionary<PaymentType, TtbPaymentInfo> _paymentPageCache = new Dictionary<PaymentType, TtbPaymentInfo>();

		public TtbPaymentFlow(IPaymentFacade paymentFacade, ILoadingOverlayController loadingOverlayManager, IViewContext screen, IScreenFactory screenFactory, IPaymentPageProvider paymentPageProvider)
		{
			_paymentFacade = paymentFacade;
			_loadingOverlayManager = loadingOverlayManager;
			_screen = screen;
			_screenFactory = screenFactory;
			_paymentPageProvider = paymentPageProvider;
		}
		
		public async Task<TtbPaymentInfo> GetPaymentPage(PaymentType paymentType)
		{
			// A cache hit returns at once without showing the overlay.
			if (_paymentPageCache.ContainsKey(paymentType))
				return _paymentPageCache[paymentType];

			// The overlay is disposed when the block exits, whether the load returns null,
			// succeeds or throws.
			using (_loadingOverlayManager.ShowGlobalOverlay())
			{
				var paymentPage = await _paymentPageProvider.GetPaymentPage(paymentType, _screen);
				var currencyInfos = paymentPage.GetCurrencyInfos<TtbCurrencyInfo>();
				// The result is null if the list is null or empty or its first entry is null, and
				// such results are never cached.
				if (currencyInfos == null || !currencyInfos.Any() || currencyInfos.First() == null)
					return null;
				var info = new TtbPaymentInfo(paymentPage, currencyInfos);
				_paymentPageCache.Add(paymentType, info);
				return info;
			}
		}

		public async Task<bool> Buy(IViewContext screen, PaymentType paymentType, ulong? tranFunnelId, int index = 0)
		{
			var info = await GetPaymentPage(paymentType);
			if (info == null) return false;
			using (_loadingOverlayManager.ShowGlobalOverlay())
			{
				// Any payment type other than TtbSpinsPurchase is bought as the coins product with
				// the coins transaction source.
				var tranSource = paymentType == PaymentType.TtbSpinsPurchase ? TransactionSource.TtbSpins : TransactionSource.TtbCoins;
				var productType = paymentType == PaymentType.TtbSpinsPurchase ? ProductType.TtbSpins : ProductType.TtbCoins;
				// index selects the entry of CurrencyInfos, with 0 meaning the first.
				var paymentInfo = await _paymentFacade.Buy(productType, info.PaymentPage.PaymentPageId, info.CurrencyInfos[index], tranSource, paymentType, tranFunnelId);
				if (paymentInfo == null) return false;
				// Completed and Pending both count as success. Any other status falls through to
				// false, after the support popup when the error is PaymentError.Exception.
				if (paymentInfo.Status == PaymentStatusV2.Completed || paymentInfo.Status == PaymentStatusV2.Pending) return true;
				
				if (paymentInfo.Error == PaymentError.Exception)
				{
					// The popup is awaited inside the using block, so the overlay is not disposed
					// until the popup task completes.
					var popup = await _screenFactory.CustomerSupportPopup();
					await screen.ShowModalPopupV3Async<bool>(popup, System.Threading.CancellationToken.None);
				}
			}
			return false;
		}
	}
}
