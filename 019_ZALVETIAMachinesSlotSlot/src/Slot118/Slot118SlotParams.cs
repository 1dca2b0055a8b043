using System.Collections.Generic;
using Evtero;
using ReelsEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.FreeSpins;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot118
{
    /// <summary>
    /// Machine 118's engines: the regular zone's engine while no free
    /// spins play and the free spins zone's engine while they do, each over the whole view of five reels by three rows with
    /// its 30 lines. The sizes, lines and scatter icon are invented.
    /// </summary>
    internal class Slot118SlotParams : MultiEngineSlotParams
    {
        private const int ReelsCount = 5;
        private const int RowsCount = 3;

        public Slot118SlotParams() : base(-1, -1)
        {
        }

        protected override void DefineSlotParams()
        {
            Params.Add(GetSlotParams());
            Params.Add(GetSlotParams());
        }

        private static DefaultGraphicsSlotParams GetSlotParams()
        {
            return new DefaultGraphicsSlotParams
            {
                SlotRows = RowsCount,
                SlotColumns = ReelsCount,
                ScatterIcons = new List<IconDescr> { new IconDescr(1, 1) },
                ResourceConvention = new MultiEngineResourceNameConvention()
            };
        }

        protected override void DefineMapReels()
        {
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize, new WinLinesMapping(1, 30),
                new FreeSpinsInactivityEngineDetector()));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize, new WinLinesMapping(1, 30),
                new FreeSpinsActivityEngineDetector()));
        }

        protected override Size ViewReelsSize => new Size(ReelsCount, RowsCount);
    }
}
