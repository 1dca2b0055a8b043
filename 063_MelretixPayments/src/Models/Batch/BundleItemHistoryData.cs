#nullable enable

namespace Melretix.Payments.Models.Batch
{
    /// <summary>
    /// Current and additional information about sku after local calculations and multipliers
    /// </summary>
    public class BundleItemHistoryData
    {
        ///<summary>
        ///Current sku state after all calculations
        ///</summary>
        public BundleItem? latestSkuState;

        ///<summary>
        ///Additional1 information about sku
        ///</summary>
        public SkuMetadata? skuMetadata;
    }
}
