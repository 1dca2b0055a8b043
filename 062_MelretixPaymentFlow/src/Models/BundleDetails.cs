/*
 * A read-only view over a TransactionBundleInfo paired with a SKU id. Every property except SkuId
 * reads the wrapped object's field on each access, so a null bundleInfo throws only when such a
 * property is read.
 */
using Melretix.Payments.Models.Transactions;

namespace Melretix.PaymentFlow.Models
{	
	public class BundleDetails
	{
	    private readonly TransactionBundleInfo _bundleInfo;
	
	    public BundleDetails(int skuId, TransactionBundleInfo bundleInfo)
	    {
	        _bundleInfo = bundleInfo;
            SkuId = skuId;
        }

	    public int SkuId { get; }

	    public long Quantity => _bundleInfo.quantity;

	    public double PaymentMultiplier => _bundleInfo.paymentMultiplier;

	    public double SaleDiscount => _bundleInfo.saleDiscount;

	    public long QuantityWithoutDiscount => _bundleInfo.quantityWithoutDiscount;

	    public bool Rewarded => _bundleInfo.rewarded;

	    public object AdditionalData => _bundleInfo.additionalData;

	    public object RewardResult => _bundleInfo.rewardResult;
	}	
}
