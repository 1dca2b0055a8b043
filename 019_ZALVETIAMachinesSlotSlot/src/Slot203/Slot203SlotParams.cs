using System.Collections.Generic;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot203
{
    /// <summary>
    /// Machine 203's reels (as 213's): one engine of 5 reels by 3 rows on
    /// the newer scenes (V3) its jackpot tooltip reads, 189's too; 30 lines and the scatter 1 are invented (no file names them).
    /// </summary>
    internal class Slot203SlotParams : MultiEngineSlotParams
    {
        public Slot203SlotParams() : base(-1, -1)
        {
            SceneVersion = ContentSystem.Scenes.SceneVersion.V3;
        }

        protected override Evtero.Size ViewReelsSize => new Evtero.Size(5, 3);

        protected override void DefineSlotParams()
        {
            Params.Add(new DefaultGraphicsSlotParams
            {
                ResourceConvention = new MultiEngineResourceNameConvention(),
                ScatterIcons = new List<IconDescr> { new IconDescr(1, 1) },
                SlotRows = 3,
                SlotColumns = 5,
                SceneVersion = SceneVersion
            });
        }

        protected override void DefineMapReels()
        {
            ReelMappings.Add(new MultiEngineReelMapping(new Evtero.Rectangle(0, 0, 5, 3), ViewReelsSize,
                new WinLinesMapping(1, 30), new AlwaysActiveEngineDetector()));
        }
    }
}
