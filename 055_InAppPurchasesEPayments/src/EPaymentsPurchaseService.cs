/*
 * Runs purchases, consumption and catalog queries against the payment SDK. Initialize must succeed
 * first: it fetches an authentication token from the host integration and builds the SDK, and most
 * public methods throw InvalidOperationException until then. Purchase starts a transaction and
 * fills an EPaymentsUnifiedPurchase through the adapter extensions. GetPurchases collects approved
 * but unacknowledged transactions per product type. Fulfill consumes a purchase by token, and when
 * the token is missing it looks the purchase up again by product name through FindPurchaseAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melretix;
using Melretix.Threading.Tasks;
using XLog;

namespace InAppPurchases.EPayments
{
    public class EPaymentsPurchaseService<TExtra> : IPurchaseService<EPaymentsUnifiedPurchase, TExtra> where TExtra : IEPaymentsPurchaseExtra
    {
        #region Members

        private static readonly XLog.Logger Log = LogManager.Default.GetLogger("EPaymentsPurchaseService");

        private readonly string _language;
        private readonly IEPaymentsSdkIntegration _sdkIntegration;

        /// <summary>
        /// Stays null until Initialize succeeds; CanMakePayments and VerifyInitialized both test
        /// this field.
        /// </summary>
        private Telrania.Purchases.EPayments.IEPaymentsSdk _paymentsSdk;
        #endregion

        #region Properties
        public PurchaseType PurchaseType => PurchaseType.EPayments;
        public bool CanMakePayments => _paymentsSdk != null;
        #endregion

        #region Events

        /// <summary>
        /// The empty handlers let the events be raised even when nothing has subscribed.
        /// </summary>
        public event Action<string> PurchaseRequested = i => {};
        public event Action<EPaymentsUnifiedPurchase> PurchaseRestored = i => {};

        #endregion

        #region Creation

        public EPaymentsPurchaseService(IEPaymentsSdkIntegration ePaymentsSdkIntegration)
        {
            _sdkIntegration = ePaymentsSdkIntegration;
            _language = ePaymentsSdkIntegration.Language;
        }

        /// <summary>
        /// Any failure, in either the token fetch or the SDK creation, is logged and turned into
        /// false, so the SDK field keeps its previous value. A later call fetches a new token and
        /// replaces the SDK.
        /// </summary>
        public async Task<bool> Initialize()
        {   
           try
            {
                var authenticationToken = await _sdkIntegration.GetAuthenticationTokenAsync(System.Threading.CancellationToken.None).ConfigureAwaitSafe(false);
                _paymentsSdk = EPaymentsSdkIntegrationAdapter.CreateSdk(_sdkIntegration, authenticationToken); 
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Failed to Initialize SDK.", e);
                return false;
            }
        }

        #endregion

        #region IPurchaseService implementation

        /// <summary>
        /// Returns true for every name without asking the SDK.
        /// </summary>
        public Task<bool> IsAvailable(string productName)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The lookup goes through GetPurchases, so it matches only transactions the SDK reports as
        /// approved and unacknowledged, and it takes the first one with this product name.
        /// </summary>
        public async Task<bool> IsUnfulfilled(string productName)
        {
            VerifyInitialized();
            if (productName == null) throw new ArgumentNullException(nameof(productName));
            var found = await FindPurchaseAsync(productName).ConfigureAwait(false);
            return found != null && !found.Acknowledged;
        }

        public Task OpenPaymentSettings()
        {    
            VerifyInitialized();
            return _paymentsSdk.OpenPaymentSettings(new Telrania.Purchases.EPayments.Models.OpenPaymentSettingsExtras
            {
                Locale = _language
            });
        }

        /// <summary>
        /// Forwards default(TExtra), which the overload below rejects whenever that default is
        /// null.
        /// </summary>
        public Task<EPaymentsUnifiedPurchase> Purchase(string productName)
        {
            return Purchase(productName, default(TExtra));
        }

        /// <summary>
        /// The extra is checked before initialization, so a null extra gives ArgumentException even
        /// when the SDK is not set up.
        /// </summary>
        public async Task<EPaymentsUnifiedPurchase> Purchase(string productName, TExtra extra)
        {
            if (extra == null) throw new ArgumentException("Extra cannot be null", nameof(extra));

            VerifyInitialized();
            var purchase = new EPaymentsUnifiedPurchase { ProductName = productName };

            var extras = new Telrania.Purchases.EPayments.Models.StartPurchaseExtras()
            {
                AppTransactionId = extra.AppTransactionId
            };

            var startPurchaseResponse = await _paymentsSdk.StartPurchase(productName, extras).ConfigureAwaitSafe(false);
            if (startPurchaseResponse.ResponseCode == Telrania.Purchases.EPayments.Models.ResponseCode.RESULT_OK)
            {
                // On success, FillPurchaseData replaces the requested ProductName with the product
                // id the SDK returned.
                purchase.FillPurchaseData(startPurchaseResponse.PurchaseData, startPurchaseResponse.PurchaseDataSignature);
            }
            else
            {
                purchase.FillErrorStatus(startPurchaseResponse);
            }

            Log.Info($"PurchaseProduct: {purchase.ProductName}; responseCode: {startPurchaseResponse.ResponseCode};");
            return purchase;
        }

        /// <summary>
        /// Returns false when no token can be found, when the SDK returns a non-OK code, or when
        /// ConsumePurchase throws. A purchase with a null ProductName throws ArgumentNullException
        /// instead.
        /// </summary>
        public async Task<bool> Fulfill(EPaymentsUnifiedPurchase purchase)
        {
            VerifyInitialized();
            VerifyHaveProductName(purchase);

            var productName = purchase.ProductName;
            var purchaseToken = purchase.PurchaseToken;

            // A purchase built only from a product name has no token, so the token comes from the
            // first unacknowledged transaction for that name.
            if (string.IsNullOrEmpty(purchaseToken))
            {
                var foundPurchase = await FindPurchaseAsync(productName).ConfigureAwait(false);
                if (foundPurchase == null) 
                {
                    Log.Warn($"Fulfill product '{productName}' failed, purchase was not found.");
                    return false;
                }
                purchaseToken = foundPurchase.PurchaseToken;
            }
     
            try
            {
                var result = await _paymentsSdk.ConsumePurchase(purchaseToken).ConfigureAwaitSafe(false);
                if (result.ResponseCode == Telrania.Purchases.EPayments.Models.ResponseCode.RESULT_OK) return true;
                Log.Error($"Fulfill product '{productName}' failed, responseCode = {result.ResponseCode}.");

            }
            catch (Exception ex)
            {
                Log.Error($"Fulfill product '{productName}' failed, exception = {ex.Message}.");
            }

            return false;
        }

        /// <summary>
        /// "INAPP" and "SUBS" are the product-type strings sent to the SDK. Any SkuType other than
        /// InApp or Subscription queries both types into one list, in-app entries first.
        /// </summary>
        public async Task<List<EPaymentsUnifiedPurchase>> GetPurchases(SkuType skuType = SkuType.InApp)
        {
            var result = new List<EPaymentsUnifiedPurchase>();
            switch (skuType)
            {
                case SkuType.InApp:
                    await GetAndAddPurchases(result, "INAPP");
                    break;
                case SkuType.Subscription:
                    await GetAndAddPurchases(result, "SUBS");
                    break;
                default:
                    await GetAndAddPurchases(result, "INAPP");
                    await GetAndAddPurchases(result, "SUBS");
                    break;
            }
            return result;
        }

        /// <summary>
        /// The array follows the order of the SDK's details list, not the order of productNames,
        /// and every entry is marked available.
        /// </summary>
        public async Task<Product[]> GetProductsInfo(IList<string> productNames)
        {
            VerifyInitialized();
            var details = await _paymentsSdk.GetProductDetails(productNames.ToList(), _language).ConfigureAwaitSafe(false);
            var products = new Product[details.DetailsList.Count];
            for (int i = 0; i < details.DetailsList.Count; i++)
            {
                var detail = details.DetailsList[i];

                var product = new Product(detail.ProductId);
                // Prefers a USD price, matched without regard to case, and falls back to the first
                // price. For example, prices [EUR, usd] pick usd, and a null price list leaves the
                // currency code and the price null.
                var price = detail.Prices?.FirstOrDefault(p => string.Equals(p.CurrencyCode, "USD", StringComparison.InvariantCultureIgnoreCase)) ?? detail.Prices?.FirstOrDefault();
                product.CurrencyCode = price?.CurrencyCode;
                product.IsAvailable = true;
                product.FormattedPrice = price?.TotalPrice;

                products[i] = product;
            }

            return products;    
        }

        /// <summary>
        /// Errors are logged and swallowed, so the caller gets whatever the other product type
        /// added. For example, a failed INAPP call still lets the SUBS results through.
        /// </summary>
        private async Task GetAndAddPurchases(List<EPaymentsUnifiedPurchase> result, string productType)
        {
            Telrania.Purchases.EPayments.Models.TransactionsResponse response;
            try
            {
                response = await _paymentsSdk.GetApprovedUnacknowledgedTransactions(productType).ConfigureAwaitSafe(false);
            }
            catch (Exception e)
            {
               Log.Error("GetApprovedUnacknowledgedTransactions failed with exception: " + e.Message);
               return;
            }

            if (response.ResponseCode != Telrania.Purchases.EPayments.Models.ResponseCode.RESULT_OK)
            {
                Log.Error($"GetApprovedUnacknowledgedTransactions failed with code: {response.ResponseCode}");
                return;
            }

            // PurchasesData, ProductIds and PurchasesDataSignatures are read as parallel lists
            // with the same index i.
            for (int i = 0; i < response.PurchasesData.Count; i++)
            {
                var data = response.PurchasesData[i];
                if (data.Acknowledged) continue;

                // The ProductIds entry is only provisional, because FillPurchaseData then replaces
                // it with data.ProductId.
                var purchase = new EPaymentsUnifiedPurchase { ProductName = response.ProductIds[i] };
                purchase.FillPurchaseData(data, response.PurchasesDataSignatures[i]);

                // An entry without a token could not be consumed by Fulfill, so it is left out of
                // the result.
                if (string.IsNullOrEmpty(purchase.PurchaseToken))
                {
                    Log.Warn("BUG: empty/null token! Skipping. Purchased data: " + purchase.PurchaseData);
                    continue;
                }

                result.Add(purchase);
            }
        }

        /// <summary>
        /// Queries only the default InApp type, so subscriptions are never found by this lookup.
        /// </summary>
        private async Task<EPaymentsUnifiedPurchase> FindPurchaseAsync(string productName)
        {
            var purchases = await GetPurchases().ConfigureAwait(false);
            var found = purchases.FirstOrDefault(i => productName == i.ProductName);
            return found;
        }

        private void VerifyHaveProductName(EPaymentsUnifiedPurchase purchase)
        {
            if (purchase.ProductName == null) throw new ArgumentNullException();
        }

        private void VerifyInitialized()
        {
            if (_paymentsSdk == null) throw new InvalidOperationException("SDK is not initialized. Call Initialize() first.");
        }

        #endregion
    }
}
