#nullable enable

namespace Melretix.Payments.Models.Batch
{
    /// <summary>
    /// Describes information about product from server
    /// </summary>
    public class PageOption
    {
        ///<summary>
        ///Product identifier
        ///</summary>
        public int optionId;

        ///<summary>
        ///Product cost
        ///</summary>
        public double cost;

        ///<summary>
        ///Product cost without discount
        ///</summary>
        public double? oldCost;

        ///<summary>
        ///Currency identifier
        ///</summary>
        public int currencyId;

        ///<summary>
        ///Name of mobile product e.g. in GooglePlayStore, AppleStore or somewhere
        ///</summary>
        public string? mobileProductName;

        ///<summary>
        ///Identifier of mobile product e.g. in GooglePlayStore, AppleStore or somewhere
        ///</summary>
        public int? mobileProductId;

        ///<summary>
        ///Page Attribute associated with purchase
        ///</summary>
        public long pageAttributeId;

        ///<summary>
        ///Payment Type (mobile platform) identifier
        ///</summary>
        public int paymentTypeId;

        /// <summary>
        /// Identifier of the bundle these items belong to.
        /// </summary>
        public long bundleId;
        /// <summary>
        /// Each entry pairs the sku state after all calculations with its initial state and applied
        /// benefits.
        /// </summary>
        public BundleItemHistoryData[] bundle = null!;

        ///<summary>
        ///Any additional information for your application
        ///</summary>
        public object? additionalData;

        /// <summary>
        /// Price converted for display, separate from cost and currencyId; may be null.
        /// </summary>
        public LocalPrice? localPrice;

        /// <summary>
        /// Coupons activated for this option; null when the response carries none.
        /// </summary>
        public ActivatedStoreCoupon[]? activatedStoreCoupons;
    }
}
