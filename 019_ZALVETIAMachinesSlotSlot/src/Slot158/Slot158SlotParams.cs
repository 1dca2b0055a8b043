/*
 * Describes the reel layout for this multi-engine machine: seven identical 5x3 graphics setups and
 * seven reel mappings that place 5x3 fields onto a 10x6 view. The mappings form three layouts,
 * each tied to an activity detector. The first is one field alone, the second is two fields
 * stacked in the left column, and the third is four fields in a two-by-two grid.
 */
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Slot.Slot141.Engine;
using ZALVETIA.Machines.Slot.Slot.Slot158.ProgressActivityDetector;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    internal class Slot158SlotParams : MultiEngineSlotParams
    {
        public Slot158SlotParams() : base(5, 3)
        {
        }

        protected override void DefineSlotParams()
        {
            // Seven entries, the same count as the reel mappings added in DefineMapReels.
            for (int i = 0; i < 7; i++)
            {
                Params.Add(GetSlotParams());
            }
        }

        private DefaultGraphicsSlotParams GetSlotParams() =>
            new DefaultGraphicsSlotParams
            {
                SlotRows = 3,
                SlotColumns = 5,
                ScatterIcons = new List<IconDescr>
                {
                    new IconDescr(1, 1),
                    new IconDescr(13, 1),
                },
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1),
                    new IconDescr(14, 1),
                    new IconDescr(31, 1),
                },
                ResourceConvention = new MultiEngineResourceNameConvention()
            };

        protected override void DefineMapReels()
        {
            var oneFieldActivityEngineDetector = new Slot158TwoReelActivityEngineDetector();
            var twoFieldActivityEngineDetector = new Slot158FourReelActivityEngineDetector();
            // The first mapping uses this detector, built from both others, while the rest use the
            // two-reel or four-reel detector directly.
            var inActivityDetector = new InActivityEngineDetector(oneFieldActivityEngineDetector, twoFieldActivityEngineDetector);

            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, 5, 3), ViewReelsSize, new WinLinesMapping(1, 40), inActivityDetector));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, 5, 3), ViewReelsSize, new WinLinesMapping(1, 40), oneFieldActivityEngineDetector));
            // Rectangle(0, 3, 5, 3) is the lower-left field of the 10x6 view. The first
            // WinLinesMapping value steps by 40 per field position (1, 41, 81, 121), and the
            // lower-left field takes 81 in both the two-field and four-field layouts.
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 3, 5, 3), ViewReelsSize, new WinLinesMapping(81, 40), oneFieldActivityEngineDetector));

            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, 5, 3), ViewReelsSize, new WinLinesMapping(1, 40), twoFieldActivityEngineDetector));
            // The four-field layout adds the right column at x = 5, giving the quadrants (0,0),
            // (5,0), (0,3) and (5,3).
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(5, 0, 5, 3), ViewReelsSize, new WinLinesMapping(41, 40), twoFieldActivityEngineDetector));

            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 3, 5, 3), ViewReelsSize, new WinLinesMapping(81, 40), twoFieldActivityEngineDetector));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(5, 3, 5, 3), ViewReelsSize, new WinLinesMapping(121, 40), twoFieldActivityEngineDetector));
        }

        protected override Size ViewReelsSize => new Size(10, 6);
    }
}
