/*
 * Pairs a loaded payment page with its Ttb currency infos. TtbPaymentFlow caches one per payment
 * type, and Buy indexes into CurrencyInfos.
 */
using System.Collections.Generic;
using Slots.Common.Lobby.Model.Payments;

namespace ZALVETIA.Common.Model.TimeTravelBonus
{
	public class TtbPaymentInfo
	{
		public IPaymentPage PaymentPage { get; }
		public IList<TtbCurrencyInfo> CurrencyInfos { get; }

		public TtbPaymentInfo(IPaymentPage paymentPage, IList<TtbCurrencyInfo> currencyInfos)
		{
			PaymentPage = paymentPage;
			CurrencyInfos = currencyInfos;
		}
	}
}
