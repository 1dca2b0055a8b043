using System.Collections.Generic;
using Evtero;
using Evtero.Polyline;
using ReelsEngine;
using ReelsEngine.Lines;
using Slots.Common.Screen;
using ZALVETIA.Machines.Slot.Common.LineModel;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.FreeSpins;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot49;

namespace ZALVETIA.Machines.Slot.Slot.Slot162
{
    /// <summary>
    /// Machine 162's parameters: an upright ways slot of two engines on one
    /// view of five reels, its regular spins' engine (<see cref="Slot162Constants.RegularEngineIndex"/>) of
    /// <see cref="Slot162Constants.RegularLineCount"/> rows while no free spins play, its free spins' engine of
    /// <see cref="Slot162Constants.FreeSpinLineCount"/> rows while they do (the regular rows at the view's top:
    /// invented), each with its scatter and its ways' frames (its line model frames icons, draws no lines).
    /// </summary>
    internal class Slot162SlotParams : MultiEngineSlotParams
    {
        private const int ReelsCount = 5;

        public Slot162SlotParams() : base(-1, -1)
        {
        }

        protected override void DefineSlotParams()
        {
            Params.Add(GetSlotParams(Slot162Constants.RegularLineCount));
            Params.Add(GetSlotParams(Slot162Constants.FreeSpinLineCount));
        }

        private DefaultGraphicsSlotParams GetSlotParams(int rows)
        {
            return new DefaultGraphicsSlotParams
            {
                SlotRows = rows,
                SlotColumns = ReelsCount,
                ScatterIcons = new List<IconDescr> { new IconDescr(Slot162Constants.ScatterIconId, 1) },
                ResourceConvention = new MultiEngineResourceNameConvention()
            };
        }

        protected override void DefineMapReels()
        {
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, ReelsCount, Slot162Constants.RegularLineCount), ViewReelsSize,
                WinLinesMapping.Wrong, new FreeSpinsInactivityEngineDetector()));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, ReelsCount, Slot162Constants.FreeSpinLineCount), ViewReelsSize,
                WinLinesMapping.Wrong, new FreeSpinsActivityEngineDetector()));
        }

        protected override Size ViewReelsSize => new Size(ReelsCount, Slot162Constants.FreeSpinLineCount);

        public override GameOrientation InitialSlotOrientation => GameOrientation.Portrait;

        protected override MultiLineProvider CreateMultiLineProvider()
        {
            return new WaysLineProvider(Params.Count);
        }

        /// <summary>Each engine's ways' line model: its frames, no lines.</summary>
        private class WaysLineProvider : MultiLineProvider
        {
            public WaysLineProvider(int enginesCount) : base(enginesCount)
            {
            }

            protected override ILineModel CreateModel(PolylineSheet lines, PolylineSheet symbolBounds, PolylineSheet reelBounds, int lineWidth)
            {
                return new NWaysLineModel(symbolBounds, reelBounds, lineWidth);
            }
        }
    }
}
