/*
 * Groups SKU entries under a bundle id, and SkusInfo carries the alias "skusInfo".
 */
using Telrania.Serialization.Attributes;

namespace Melretix.Missions.Models.Rewards
{
    public class RewardBundle
    {
        public string Id { get; set; }

        [PropertyAlias("skusInfo")]
        public SkuInfo[] SkusInfo { get; set; }
    }
}
