/*
 * Configures the slot as a 5 by 4 grid played through five reel engines. One engine covers the
 * whole grid with win lines. The other four cover one row each, have no win line mapping and take
 * their activity from the respin detector. Graphics params are added in the same order: one 4-row
 * set and four 1-row sets, all with the same wild icon and no bonus icons.
 */
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Slot.Slot141.Engine;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot197
{
    internal class Slot197SlotParams : MultiEngineSlotParams
    {
        private readonly IActivityEngineDetector _respinDetector;

        protected override Size ViewReelsSize => new Size(5, 4);

        public Slot197SlotParams(IActivityEngineDetector respinDetector) : base(5, 4)
        {
            FooterType = FooterType.Fixed;
            // The bonus icon list is empty here and in every graphics param.
            BonusIcons = new List<IconDescr>();

            _respinDetector = respinDetector;
        }

        public override IResourceNameConvention CreateResourceConvention()
        {
            return new SeparatedResourceNameConvention();
        }
        
        protected override void DefineSlotParams()
        {
            // The 4-row set for the full grid comes first and the four 1-row sets follow, in the
            // same order as the reel mappings below.
            Params.Add(GetDefaultGraphicsSlotParam(4));
            Params.Add(GetDefaultGraphicsSlotParam(1));
            Params.Add(GetDefaultGraphicsSlotParam(1));
            Params.Add(GetDefaultGraphicsSlotParam(1));
            Params.Add(GetDefaultGraphicsSlotParam(1));
        }

        private DefaultGraphicsSlotParams GetDefaultGraphicsSlotParam(int rowsCount)
        {
            return new DefaultGraphicsSlotParams()
            {
                SlotColumns = 5,
                SlotRows = rowsCount,
                BonusIcons = new List<IconDescr>(),
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1)
                },
                ResourceConvention = new MultiEngineResourceNameConvention()
            };
        }
        
        protected override void DefineMapReels()
        {
            var lineIconsSize = new Size(5, 1);

            // The full grid takes its activity from InActivityEngineDetector wrapping the respin
            // detector, while each row mapping uses the respin detector directly.
            ReelMappings.Add(new MultiEngineReelMapping(
                new Rectangle(0, 0, 5, 4),
                ViewReelsSize,
                new WinLinesMapping(1, 50),
                new InActivityEngineDetector(new[] {_respinDetector})
            ));
            // The row mappings step the rectangle's second coordinate from 0 to 3, each 5 wide and
            // 1 high, one per grid row.
            ReelMappings.Add(new MultiEngineReelMapping(
                new Rectangle(0, 0, 5, 1),
                lineIconsSize,
                WinLinesMapping.Wrong,
                _respinDetector
            ));
            ReelMappings.Add(new MultiEngineReelMapping(
                new Rectangle(0, 1, 5, 1),
                lineIconsSize,
                WinLinesMapping.Wrong,
                _respinDetector
            ));
            ReelMappings.Add(new MultiEngineReelMapping(
                new Rectangle(0, 2, 5, 1),
                lineIconsSize,
                WinLinesMapping.Wrong,
                _respinDetector
            ));
            ReelMappings.Add(new MultiEngineReelMapping(
                new Rectangle(0, 3, 5, 1),
                lineIconsSize,
                WinLinesMapping.Wrong,
                _respinDetector
            ));
        }
    }
}
