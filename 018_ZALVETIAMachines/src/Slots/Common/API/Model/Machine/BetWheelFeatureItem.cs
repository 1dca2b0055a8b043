using System.Collections.Generic;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>A bet's wheel as a spin's response tells it (222's wheel feature): its sectors' prizes and how often it was upgraded.</summary>
    public class BetWheelFeatureItem
    {
        public int BetId { get; set; }

        public int WheelUpgradesCount { get; set; }

        public List<WheelPrize> WheelFeatureMessages { get; set; } = new List<WheelPrize>();
    }
}
