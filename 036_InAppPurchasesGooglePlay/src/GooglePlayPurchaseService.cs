/*
 * Implements the Google Play purchase service on top of a billing service object that makes the
 * store calls. Initialize starts that service once and restarts it only after a finished attempt
 * left no in-app capability, so concurrent callers share one task. Purchase looks up product
 * details, or the older sku details when the newer feature is unsupported. It checks the needed
 * capability, runs the purchase, and turns the result and each billing exception into a purchase
 * record instead of throwing. Fulfill consumes in-app purchases and acknowledges subscriptions,
 * and GetPurchases lists only purchases not yet acknowledged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using InAppPurchases.GooglePlay.Extension;
using XLog;

namespace InAppPurchases.GooglePlay
{
    using Purchase = global::Android.BillingClient.Api.Purchase;

    public class GooglePlayPurchaseService : IPurchaseService<GooglePlayPurchase>
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(GooglePlayPurchaseService));

        #region Events

        /// <summary>
        /// Both events start with an empty handler, so they could be raised without a null check;
        /// none of this class's methods raises them.
        /// </summary>
        public event Action<GooglePlayPurchase> PurchaseRestored = _ => { };
        public event Action<string> PurchaseRequested = _ => { };

        #endregion

        private readonly GooglePlayBillingService _billingService;
        /// <summary>
        /// The single shared initialization run. It is null until Initialize is first called and is
        /// replaced only when NeedsInitialization allows it.
        /// </summary>
        private Task<BillingServiceCapabilities> _initializationTask;

        public GooglePlayPurchaseService(GooglePlayBillingService billingService)
        {
            _billingService = billingService;
        }

        public PurchaseType PurchaseType => PurchaseType.GooglePlay;
        /// <summary>
        /// Reads the billing service's current capabilities on each call, so the answer can change
        /// once initialization completes or is restarted.
        /// </summary>
        public bool CanMakePayments => _billingService.Capabilities.HasFlag(BillingServiceCapabilities.InApps);

        /// <summary>
        /// True when no run has started yet, or when the last run has finished without in-app
        /// capability. A run still in progress is never replaced. Because &amp;&amp; binds tighter
        /// than ||, the second case needs both of its parts.
        /// </summary>
        private bool NeedsInitialization =>
            _initializationTask == null ||
            !CanMakePayments &&
            _initializationTask.IsCompleted;

        /// <summary>
        /// Returns whether in-app purchases are available once the shared run completes. A failed
        /// run is logged and gives false instead of throwing.
        /// </summary>
        public async Task<bool> Initialize()
        {
            if (NeedsInitialization)
            {
                // Double-checked lock: the outer test skips locking when a run already exists, and
                // the inner test stops two callers that both passed the outer test from starting
                // two runs.
                lock (this)
                {
                    if (NeedsInitialization)
                    {
                        _initializationTask = _billingService.Initialize();
                    }
                }
            }

            try
            {
                // A faulted initialization task rethrows here and is caught below; awaiting an
                // already completed task returns its stored capabilities at once.
                var result = await _initializationTask.ConfigureAwait(false);
                return result.HasFlag(BillingServiceCapabilities.InApps);
            }
            catch (Exception e)
            {
                Log.Error("Billing service initialization failed: ", e);
                return false;
            }
        }

        /// <summary>
        /// Shortcut that wraps a bare product name in parameters without a user identifier and
        /// defers to the full overload.
        /// </summary>
        public Task<GooglePlayPurchase> Purchase(string productName)
        {
            return Purchase(new GooglePlayPurchaseParameters(productName));
        }

        public async Task<GooglePlayPurchase> Purchase(GooglePlayPurchaseParameters purchaseParameters)
        {
            // Only a null parameter object throws; every store failure after this point is
            // reported through the returned record's Status and Error fields.
            if (purchaseParameters == null) throw new ArgumentNullException(nameof(purchaseParameters));
            var purchase = new GooglePlayPurchase
            {
                ProductName = purchaseParameters.ProductName
            };

            try
            {
                Func<Task<Purchase>> purchaseHandler;
                // The newer product-details path is used when the billing service reports support
                // for it. Otherwise the obsolete sku-details calls are used, with the obsolete
                // warning suppressed around them.
                if (_billingService.IsProductDetailsFeatureSupported)
                {
                    var productDetails = await _billingService.GetProductDetails(purchaseParameters.ProductName);
                    // A product the store does not return gives a Failed record with
                    // ProductIsNotAvalable instead of an exception. The error's enum name doubles
                    // as the user-facing text.
                    if (productDetails == null)
                    {
                        Log.Warn($"Product details for '{purchase.ProductName}' not found.");
                        purchase.Status = PurchaseStatus.Failed;
                        purchase.Error = PurchaseError.ProductIsNotAvalable;
                        purchase.ErrorDescription =
                            $"Couldn't found product details for the given productName: {purchaseParameters.ProductName}.";
                        purchase.UserFriendlyError = purchase.Error.ToString();
                        return purchase;
                    }

                    // SkuType comes from the store's product type string, and an unknown string
                    // becomes Undefined.
                    purchase.SkuType = SkuTypeHelper.ToSkuType(productDetails.ProductType);
                    // The purchase call is captured in a delegate so it starts only after the
                    // capability check below has passed.
                    purchaseHandler = () => _billingService.PurchaseProduct(
                        productDetails,
                        purchaseParameters.UserIdentifier);
                }
                else
                {
#pragma warning disable CS0612 // Type or member is obsolete
                    var skuDetails = await _billingService.GetSkuDetail(purchaseParameters.ProductName);
                    if (skuDetails == null)
                    {
                        Log.Warn($"Sku details for product: '{purchase.ProductName}' not found.");
                        purchase.Status = PurchaseStatus.Failed;
                        purchase.Error = PurchaseError.ProductIsNotAvalable;
                        purchase.ErrorDescription =
                            $"Couldn't found sku details for the given productName: {purchaseParameters.ProductName}.";
                        purchase.UserFriendlyError = purchase.Error.ToString();
                        return purchase;
                    }

                    purchase.SkuType = SkuTypeHelper.ToSkuType(skuDetails.Type);
                    purchaseHandler = () => _billingService.PurchaseProduct(
                        skuDetails,
                        purchaseParameters.UserIdentifier);
#pragma warning restore CS0612 // Type or member is obsolete
                }

                // Picks the capability flag the product type needs; for example, a subscription
                // product needs the Subscriptions flag and an in-app product the InApps flag.
                var requiredBillingType = purchase.SkuType switch
                {
                    SkuType.InApp => BillingServiceCapabilities.InApps,
                    SkuType.Subscription => BillingServiceCapabilities.Subscriptions,
                    _ => BillingServiceCapabilities.None
                };

                // A missing capability returns a Failed record with PaymentsRestricted. Unlike the
                // not-found case, ErrorDescription is left unset.
                if (!_billingService.Capabilities.HasFlag(requiredBillingType))
                {
                    Log.Error($"Purchase product '{purchase.ProductName}' failed, billing '{requiredBillingType}' is unavailable.");
                    purchase.Status = PurchaseStatus.Failed;
                    purchase.Error = PurchaseError.PaymentsRestricted;
                    purchase.UserFriendlyError = purchase.Error.ToString();
                    return purchase;
                }

                // Copies the store's purchase fields onto the record. Status follows the store's
                // purchase state, so a pending purchase returns Pending, not Purchased.
                var p = await purchaseHandler().ConfigureAwait(false);
                purchase.PurchaseOriginalJson = p.OriginalJson;
                purchase.PurchaseSignature = p.Signature;
                purchase.PurchaseToken = p.PurchaseToken;
                purchase.OrderId = p.OrderId;
                purchase.Status = p.PurchaseState.ToPurchaseStatus();
                purchase.ObfuscatedUserId = p.AccountIdentifiers.ObfuscatedAccountId;
                Log.Info($"Purchase product '{purchase.ProductName}' completed with '{purchase.Status}' status.");
            }
            catch (Exceptions.PurchaseCanceledException e)
            {
                Log.Info($"Purchase product '{purchase.ProductName}' canceled {e.Result}.", e);
                // A user cancel sets only Status and the user-facing text, and leaves Error at its
                // default.
                purchase.Status = PurchaseStatus.UserCanceled;
                purchase.UserFriendlyError = PurchaseStatus.UserCanceled.ToString();
            }
            catch (Exceptions.PurchaseAlreadyOwnedException e)
            {
                Log.Error($"Purchase product '{purchase.ProductName}' failed, product is already owned {e.Result}.");
                purchase.Status = PurchaseStatus.Failed;
                // Already owned is reported as ProductIsUnfulfilled, and the store's debug message
                // from the carried result becomes the description.
                purchase.Error = PurchaseError.ProductIsUnfulfilled;
                purchase.UserFriendlyError = purchase.Error.ToString();
                purchase.ErrorDescription = e.Result.BillingResult.DebugMessage;
            }
            catch (Exceptions.PurchaseResponseException e)
            {
                Log.Error($"Purchase product '{purchase.ProductName}' failed with result {e.Result}.", e);
                purchase.Status = PurchaseStatus.Failed;
                purchase.Error = PurchaseError.GooglePlayStoreError;
                purchase.UserFriendlyError = purchase.Error.ToString();
                purchase.ErrorDescription = e.Result.BillingResult.DebugMessage;
            }
            catch (BillingException e)
            {
                Log.Error($"Purchase product '{purchase.ProductName}' failed.", e);
                purchase.Status = PurchaseStatus.Failed;
                purchase.Error = PurchaseError.GooglePlayStoreError;
                purchase.UserFriendlyError = purchase.Error.ToString();
                // For a general billing failure the description is the whole exception text,
                // including its message and stack.
                purchase.ErrorDescription = e.ToString();
            }

            return purchase;
        }

        /// <summary>
        /// Throws for a null or empty name. It returns true only when a purchase for the product is
        /// found and is not yet acknowledged; no purchase gives false.
        /// </summary>
        public async Task<bool> IsUnfulfilled(string productName)
        {
            if (string.IsNullOrEmpty(productName))
                throw new ArgumentNullException(nameof(productName), "productName is null or empty");
            
            var p = await _billingService.FindPurchase(productName).ConfigureAwait(false);
            return p != null && !p.IsAcknowledged;
        }

        /// <summary>
        /// InApp and Subscription each query one store type. Undefined or any other value queries
        /// in-app then subscription purchases and joins them in that order, in a list sized to
        /// their combined count.
        /// </summary>
        public async Task<List<GooglePlayPurchase>> GetPurchases(SkuType skuType = SkuType.Undefined)
        {
            switch (skuType)
            {
                case SkuType.InApp:
                    return await GetPurchases(BillingClient.SkuType.Inapp);
                case SkuType.Subscription:
                    return await GetPurchases(BillingClient.SkuType.Subs);
                default:
                    var inAppPurchases = await GetPurchases(BillingClient.SkuType.Inapp);
                    var subs = await GetPurchases(BillingClient.SkuType.Subs);
                    var list = new List<GooglePlayPurchase>(inAppPurchases.Count + subs.Count);
                    list.AddRange(inAppPurchases);
                    list.AddRange(subs);
                    return list;
            }
        }

        /// <summary>
        /// The passed record's own token is used when present; otherwise the token comes from
        /// looking the purchase up by product name. Only a record whose Status is Purchased goes
        /// on: in-app records are consumed, subscriptions are acknowledged, and any other type
        /// returns false without a store call.
        /// </summary>
        public async Task<bool> Fulfill(GooglePlayPurchase purchase)
        {
            string token;
            if (!string.IsNullOrEmpty(purchase.PurchaseToken))
            {
                token = purchase.PurchaseToken;
            }
            else
            {
                // The looked-up purchase supplies only the token; status and type still come from
                // the passed record.
                var p = await _billingService.FindPurchase(purchase.ProductName).ConfigureAwait(false);
                if (p == null)
                {
                    Log.Warn($"Fulfill product '{purchase.ProductName}' failed, purchase was not found.");
                    return false;
                }

                token = p.PurchaseToken;
            }

            // This check runs after the token step, so a lookup by name can happen even for a
            // record that is then rejected here.
            if (purchase.Status != PurchaseStatus.Purchased)
            {
                Log.Warn($"Fulfill product '{purchase.ProductName}' failed, purchase state is {purchase.Status}, and could not be acknowledged.");
                return false;
            }

            // In-app purchases are consumed rather than just acknowledged, and success depends
            // only on the returned response code.
            if (purchase.SkuType == SkuType.InApp)
            {
                Log.Info($"Consuming {SkuType.InApp} {purchase.ProductName}");
                var code = await _billingService.ConsumePurchase(token).ConfigureAwait(false);
                return IsFullFillSuccessful(code, purchase.ProductName);
            }
            
            if (purchase.SkuType == SkuType.Subscription)
            {
                Log.Info($"Acknowledging {SkuType.Subscription} {purchase.ProductName}");
                var code = await _billingService.AcknowledgePurchase(token).ConfigureAwait(false);
                return IsFullFillSuccessful(code, purchase.ProductName);
            }
            
            Log.Warn($"Purchase name = {purchase.ProductName}, type = {purchase.SkuType} was not fulfilled.");
            return false;
        }

        /// <summary>
        /// A product counts as available when its details lookup returns non-null. Billing
        /// exceptions are logged and give false, while exceptions of other types reach the caller.
        /// </summary>
        public async Task<bool> IsAvailable(string productName)
        {
            try
            {
                if (_billingService.IsProductDetailsFeatureSupported)
                {
                    var details = await _billingService.GetProductDetails(productName).ConfigureAwait(false);
                    return details != null;
                }
#pragma warning disable CS0612 // Type or member is obsolete
                var sku = await _billingService.GetSkuDetail(productName).ConfigureAwait(false);
                return sku != null;
#pragma warning restore CS0612 // Type or member is obsolete
            }
            catch (BillingException e)
            {
                Log.Error($"Failed to check if product '{productName}' is available.", e);
                return false;
            }
        }

        public async Task OpenPaymentSettings()
        {
            await _billingService.OpenPaymentSettings().ConfigureAwait(false);
        }

        public async Task OpenPaymentSettings(string productName)
        {
            await _billingService.OpenPaymentSettingsForProduct(productName).ConfigureAwait(false);
        }

        /// <summary>
        /// Only an Ok response code counts as success; any other code is logged with the product
        /// name and gives false.
        /// </summary>
        private bool IsFullFillSuccessful(BillingResponseCode code, string productName)
        {
            if (code == BillingResponseCode.Ok)
            {
                return true;
            }
            Log.Error($"Fulfill product '{productName}' failed, responseCode = {code}.");
            return false;
        }

        /// <summary>
        /// Lists purchases of one store product type, keeps only those not yet acknowledged and
        /// maps each to a record. ProductName is the first product id, or the first sku on the
        /// older path, and is null when the list is empty. PurchaseToken is not set here, so
        /// Fulfill finds the token by name for these records whenever it is empty.
        /// </summary>
        private async Task<List<GooglePlayPurchase>> GetPurchases(string productType)
        {
            var purchases = await _billingService.GetPurchases(productType).ConfigureAwait(false);

            return purchases.Where(p => !p.IsAcknowledged).Select(p => new GooglePlayPurchase()
            {
                ProductName = _billingService.IsProductDetailsFeatureSupported ? p.Products.FirstOrDefault() : p.Skus?.FirstOrDefault(),
                PurchaseOriginalJson = p.OriginalJson,
                PurchaseSignature = p.Signature,
                OrderId = p.OrderId,
                Status = p.PurchaseState.ToPurchaseStatus(),
                Error = PurchaseError.None,
                SkuType = SkuTypeHelper.ToSkuType(productType),
                AutoRenewableSubscription = p.IsAutoRenewing,
                ObfuscatedUserId = p.AccountIdentifiers.ObfuscatedAccountId
            }).ToList();
        }
    }
}
