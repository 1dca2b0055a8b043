using Slots.Common.PaymentsV2;

namespace Slots.Common.API.Model.Reward
{
    /// <summary>
    /// A benefit a reward gives: the product (sku) and its data.
    /// </summary>
    public class BenefitInfo
    {
        public SkuId SkuId { get; set; }

        public object SkuData { get; set; }
    }
}
