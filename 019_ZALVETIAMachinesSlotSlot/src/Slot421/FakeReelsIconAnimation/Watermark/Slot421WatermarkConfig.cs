/*
 * Watermark icon settings for this slot, exposed through IWatermarkIconsConfig. WatermarkIcons
 * defaults to a one-element list, which the fake-reels animation component matches against view
 * reel icon ids.
 */
using ZALVETIA.Machines.Slot.Slot.Slot270.Configs;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.FakeReelsIconAnimation.Watermark
{
    public class Slot421WatermarkConfig : IWatermarkIconsConfig
    {
        public IList<int> WatermarkIcons { get; set; } = new List<int>() { 13 };
        public int MaxWatermarkOnIconAmount { get; set; }
        public int BeforeFlyDelayDuration { get; set; }
        public int TotalWatermarkFeatureLimit { get; set; }
        /// <summary>
        /// Get-only with no initializer and no constructor assignment, so this always returns
        /// false.
        /// </summary>
        public bool IsShowWatermarksOnSlotStart { get; }
        public IList<int> FlyingWatermarkIcons { get; set; }
        public IList<int> SequentalAnimatedIcons { get; set; }
        public IList<int> ParallelAnimatedIcons { get; set; }
        public Dictionary<int, List<int>> WatermarkIconsMapDictionary { get; set; }
    }
}
