#nullable enable

namespace Melretix.Payments.Models.Page
{
    /// <summary>
    ///Contains multipliers metadata that affects the calculation of the reward for sku purchase.
    /// </summary>
    public class MultipliersMetadata
    {
        /// <summary>
        ///The sku/bundle cost as it should be without multipliers that may affect it, such as sale and upgrade.
        /// </summary>
        public double? baseAmount;
        /// <summary>
        ///The current applied multiplier by the purchase of the sku.
        /// </summary>
        public double? multiplier;

        /// <summary>
        ///All applied multipliers by the purchase of the sku, including the current sku multiplier.
        /// </summary>
        public object? multiplierDetails;
    }
}
