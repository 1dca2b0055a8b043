/*
 * One SKU in a bundle: an integer id that defaults to zero, plus untyped Result and SkuData
 * payloads.
 */
using Telrania.Serialization.Attributes;

namespace Melretix.Missions.Models.Rewards
{
    public class SkuInfo
    {
        public int SkuId { get; set; }
        public object Result { get; set; }

        [PropertyAlias("skuData")]
        public object SkuData { get; set; }
    }
}
