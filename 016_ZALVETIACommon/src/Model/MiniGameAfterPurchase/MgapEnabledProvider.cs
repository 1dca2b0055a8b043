/*
 * Decides whether Mgap is enabled for a purchase context. Every overload first checks the
 * MgapFirstStep feature flag and returns true when it is on. Only when the flag is off does an
 * overload look at an mgapEnabled value. That value comes from the given currency info, currency
 * infos, offer data or SKU data. The async overload takes it from the coin currency infos of the
 * legacy payment page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Payment;
using Slots.Common.API.Model.PersonalOffer;
using Slots.Common.API.Model.SkuData;
using Slots.Common.FeatureChecker;
using Slots.Common.Lobby.Model.Payments;
using XLog;

namespace ZALVETIA.Common.Model.MiniGameAfterPurchase
{
    public class MgapEnabledProvider
    {
        private readonly IFeaturesChecker _featuresChecker;
        private readonly IPaymentPageProvider _paymentPageProvider;

        public MgapEnabledProvider(IFeaturesChecker featuresChecker, IPaymentPageProvider paymentPageProvider)
        {
            _featuresChecker = featuresChecker;
            _paymentPageProvider = paymentPageProvider;
        }

        public bool IsMgapEnabled(CoinsCurrencyInfo currencyInfo)
        {
            return IsEnabledFirstStep || currencyInfo.mgapEnabled;
        }

        /// <summary>
        /// Loads the legacy payment page silently with no cancellation token. The result is true if
        /// any coin currency info on it has mgapEnabled, and false for an empty list.
        /// </summary>
        public async Task<bool> IsMgapEnabled()
        {
            if (IsEnabledFirstStep)
            {
                return true;
            }

            try
            {
                var paymentPage = await _paymentPageProvider.GetPaymentPageSilentAsync(PaymentType.Legacy, CancellationToken.None);
                return paymentPage.GetCurrencyInfos<CoinsCurrencyInfo>().Any(x => x.mgapEnabled);
            }
            catch (OperationCanceledException)
            {
                // Cancellation yields false without logging. Any other failure below is logged and
                // also yields false, so fetch errors do not reach the caller.
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("Error while get payment page or currency info", ex);
                return false;
            }
        }

        public bool IsMgapEnabled(IEnumerable<CoinsCurrencyInfo> coinsCurrencyInfos)
        {
            // With the flag off, an empty sequence gives false, and Any stops at the first enabled
            // entry.
            return IsEnabledFirstStep || coinsCurrencyInfos.Any(x => x.mgapEnabled);
        }

        public bool IsMgapEnabled(OfferAdditionalDataDto offerAdditionalData)
        {
            return IsEnabledFirstStep || offerAdditionalData.mgapEnabled;
        }

        public bool IsMgapEnabled(CoinsSkuData skuData)
        {
            return IsEnabledFirstStep || skuData.MgapEnabled;
        }

        /// <summary>
        /// The feature checker is queried on every call rather than cached here.
        /// </summary>
        private bool IsEnabledFirstStep => _featuresChecker.IsEnabled(FeatureType.MgapFirstStep);
        private static Logger Log = LogManager.Default.GetLogger(typeof(MgapEnabledProvider).Name);
    }
}
