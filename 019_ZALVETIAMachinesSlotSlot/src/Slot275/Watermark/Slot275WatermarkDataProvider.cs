using System.Collections.Generic;
using Evtero;
using ZALVETIA.Machines.Shared.Slot.Watermarks;
using ZALVETIA.Machines.Slot.Slot.Slot270;
using ZALVETIA.Machines.Slot.Slot.Slot270.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot275.Watermark
{
    /// <summary>
    /// The watermarks a slot opens with: shown where its config says so (IsShowWatermarksOnSlotStart); no answer the
    /// slot reads gives any, so it opens with none.
    /// </summary>
    public class Slot275WatermarkDataProvider : IWatermarkDataProvider<Slot270WaterItem>, IWatermarkInitializeStateProvider
    {
        private readonly IWatermarkIconsConfig _config;

        public Slot275WatermarkDataProvider(IWatermarkIconsConfig config)
        {
            _config = config;
        }

        public bool SetInitialWatermarks => _config.IsShowWatermarksOnSlotStart;

        public IReadOnlyDictionary<Point, Slot270WaterItem> GetInitialWatermarks()
        {
            return new Dictionary<Point, Slot270WaterItem>();
        }
    }
}
