/*
 * Describes the layout of the 5-column, 4-row game for the multi-engine setup. It adds one
 * graphics parameter set, whose wild list is the configured random wild id range plus three
 * jackpot wild icons. It also adds one reel mapping over the whole grid, with the V2 scene
 * version.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot174.Config;
using ContentSystem.Scenes;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot174
{
    internal class Slot174SlotParams : MultiEngineSlotParams
    {
        private readonly Slot174Config _slotConfig;
        
        public Slot174SlotParams(Slot174Config slotConfig) : base(5, 4)
        {
            _slotConfig = slotConfig;
            SceneVersion = SceneVersion.V2;
        }

        protected override void DefineSlotParams()
        {
            Params.Add(GetSlotParams());
        }

        private DefaultGraphicsSlotParams GetSlotParams()
        {
            // The range is inclusive: start 20 and end 23 give a count of 23 - 20 + 1 = 4, so ids
            // 20 to 23. An end below the start gives a negative count, which Enumerable.Range
            // rejects with an exception.
            var wilds = Enumerable.Range(
                _slotConfig.RandomWild.ReplaceFromStartId,
                _slotConfig.RandomWild.ReplaceFromEndId - _slotConfig.RandomWild.ReplaceFromStartId + 1
            ).Select(x => new IconDescr(x, 1)).ToList();
            
            wilds.Add(new IconDescr(_slotConfig.Jackpot.WildIconId, 1));
            wilds.Add(new IconDescr(_slotConfig.Jackpot.WildProgressiveIconId, 1));
            wilds.Add(new IconDescr(_slotConfig.Jackpot.WildProgressiveFakeIconId, 1));
            
            return new DefaultGraphicsSlotParams
            {
                SlotRows = 4,
                SlotColumns = 5,
                WildIcons = wilds,
                ResourceConvention = new MultiEngineResourceNameConvention(),
                SceneVersion = SceneVersion.V2
            };
        }

        protected override void DefineMapReels()
        {
            // The rectangle spans columns 0 to 4 and rows 0 to 3, matching ViewReelsSize, so the
            // single engine maps onto every view cell.
            ReelMappings
                .Add(new MultiEngineReelMapping
                    (new Rectangle(
                            0,
                            0,
                            5,
                            4),
                        ViewReelsSize,
                        new WinLinesMapping(1, 50),
                        new AlwaysActiveEngineDetector()));
        }

        protected override Size ViewReelsSize => new Size(5, 4);
        public override GameOrientation InitialSlotOrientation => GameOrientation.Horizontal;
    }
}
