/*
 * Holds what identifies a product purchase request: the page attribute id, the mobile product
 * name, and an optional source type and associated user.
 */
namespace Melretix.PaymentFlow.Models
{
    public class ProductInfo
    {
        private string _mobileProductName;

        public ProductInfo(long pageAttributeId, string mobileProductName, long? transactionSourceTypeId = null, string associatedUserId = null)
        {
            PageAttributeId = pageAttributeId;
            MobileProductName = mobileProductName;
            TransactionSourceTypeId = transactionSourceTypeId;
            AssociatedUserId = associatedUserId;
        }

        internal ProductInfo()
        {
        }

        public string MobileProductName
        {
            // Fills and caches a fallback when no name is set; for example, id 42 gives
            // "pageAttributeId : 42". A later change to PageAttributeId does not update a fallback
            // that is already cached.
            get => _mobileProductName ?? (_mobileProductName = $"pageAttributeId : {PageAttributeId}");
            set => _mobileProductName = value;
        }

        public long PageAttributeId { get; set; }

        public long? TransactionSourceTypeId { get; set; }
        public string AssociatedUserId { get; set; }
    }
}
