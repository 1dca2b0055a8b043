using System.Collections.Generic;
using ContentSystem.Scenes;
using Evtero;
using ReelsEngine;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot137
{
    /// <summary>
    /// Machine 137's engines: the regular 5x3 slot (engine 0,
    /// its lines), the re-spins' slot of one 5x1 engine a row (engines 1-3, active on re-spins, as 212's), and the
    /// animation engine over the whole view (engine 4) that the anim reel engine shows for a win. The scatter icon is invented.
    /// </summary>
    internal class Slot137SlotParams : MultiEngineWithAnimEngineSlotParams
    {
        private readonly IActivityEngineDetector _respinDetector;

        public Slot137SlotParams(IActivityEngineDetector respinDetector, int animEngineIndex) : base(animEngineIndex, 5, 3)
        {
            _respinDetector = respinDetector;
            SceneVersion = SceneVersion.V3;
        }

        public override IResourceNameConvention CreateResourceConvention()
        {
            return new SeparatedResourceNameConvention();
        }

        protected override void DefineSlotParams()
        {
            Params.Add(GetDefaultGraphicsSlotParam(3));
            Params.Add(GetDefaultGraphicsSlotParam(1));
            Params.Add(GetDefaultGraphicsSlotParam(1));
            Params.Add(GetDefaultGraphicsSlotParam(1));
            Params.Add(GetDefaultGraphicsSlotParam(3));
        }

        private static DefaultGraphicsSlotParams GetDefaultGraphicsSlotParam(int rowsCount)
        {
            return new DefaultGraphicsSlotParams
            {
                SlotColumns = 5,
                SlotRows = rowsCount,
                ScatterIcons = new List<IconDescr> { new IconDescr(1, 1) },
                WildIcons = new List<IconDescr>(),
                BonusIcons = new List<IconDescr>(),
                ResourceConvention = new MultiEngineResourceNameConvention(),
            };
        }

        protected override Size ViewReelsSize => new Size(5, 3);

        protected override void DefineMapReels()
        {
            var rowSize = new Size(5, 1);
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize, new WinLinesMapping(1, 30),
                new InActivityEngineDetector(_respinDetector)));
            for (var row = 0; row < 3; row++)
            {
                ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, row, 5, 1), rowSize, WinLinesMapping.Wrong, _respinDetector));
            }
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize));
        }
    }
}
