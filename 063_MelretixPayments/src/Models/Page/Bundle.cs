#nullable enable

namespace Melretix.Payments.Models.Page
{
    /// <summary>
    /// Details of product information inside package (Page)
    /// </summary>
    public class Bundle
    {
        ///<summary>
        ///ID of product in bundle
        ///</summary>
        public int skuId;

        ///<summary>
        ///True if this product is the default one in its bundle
        ///</summary>
        public bool @default;

        ///<summary>
        ///Additional info about sku
        ///</summary>
        public object? skuData;

        /// <summary>
        /// Reward calculation data for this sku; null when no multipliers apply.
        /// </summary>
        public MultipliersMetadata? multipliersMetadata;
    }
}
