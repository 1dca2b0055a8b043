using System.Collections.Generic;
using System.Linq;
using Evtero;
using ReelsEngine;
using Slots.Common.Screen;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.FreeSpins;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot164
{
    /// <summary>
    /// Machine 164's parameters: five engines of five reels by three rows on one
    /// view, the regular spins' one (engine 0) while no free spins play, the four free spins' slots (engines 1 to 4, two by
    /// two; the wheel opens two to four of them) while they do, each with its scatter (icon 1, the builder's anticipated
    /// icon). It fills the wild reels' table the builder shares with the reel engine and the wheel: the wild reels each of
    /// the wheel's eight sectors gives (the reels and the twenty lines an engine are invented: no file gives them).
    /// </summary>
    internal class Slot164SlotParams : MultiEngineSlotParams
    {
        public const int FreeSpinsSlotsCount = 4;
        private const int ReelsCount = 5;
        private const int RowsCount = 3;
        private const int LinesPerEngine = 20;
        private const int ScatterIconId = 1;

        private static readonly int[][] SectorsWildReels =
        {
            new[] { 2 }, new[] { 1, 3 }, new[] { 2 }, new[] { 1, 2, 3 },
            new[] { 2 }, new[] { 1, 3 }, new[] { 2 }, new[] { 1, 2, 3 },
        };

        public Slot164SlotParams(List<List<int>> wildReelsTable) : base(ReelsCount, RowsCount)
        {
            if (wildReelsTable.Count == 0)
            {
                wildReelsTable.AddRange(SectorsWildReels.Select(reels => reels.ToList()));
            }
        }

        protected override void DefineSlotParams()
        {
            for (var engine = 0; engine <= FreeSpinsSlotsCount; engine++)
            {
                Params.Add(new DefaultGraphicsSlotParams
                {
                    SlotRows = RowsCount,
                    SlotColumns = ReelsCount,
                    ScatterIcons = new List<IconDescr> { new IconDescr(ScatterIconId, 1) },
                    ResourceConvention = new MultiEngineResourceNameConvention()
                });
            }
        }

        protected override void DefineMapReels()
        {
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, ReelsCount, RowsCount), ViewReelsSize,
                new WinLinesMapping(1, LinesPerEngine), new FreeSpinsInactivityEngineDetector()));
            for (var slot = 0; slot < FreeSpinsSlotsCount; slot++)
            {
                ReelMappings.Add(new MultiEngineReelMapping(
                    new Rectangle(slot % 2 * ReelsCount, slot / 2 * RowsCount, ReelsCount, RowsCount), ViewReelsSize,
                    new WinLinesMapping(slot * LinesPerEngine + 1, LinesPerEngine), new FreeSpinsActivityEngineDetector()));
            }
        }

        protected override Size ViewReelsSize => new Size(ReelsCount * 2, RowsCount * 2);
    }
}
