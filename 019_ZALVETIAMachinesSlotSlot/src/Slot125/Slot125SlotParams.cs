using System.Collections.Generic;
using ContentSystem.Scenes;
using Evtero;
using ReelsEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot125
{
    /// <summary>
    /// Machine 125's engine (as 142's, its family's): one engine of five reels by
    /// three rows over the whole view with 30 lines, its scatter, bonus and flying wild icons (the icons are invented).
    /// </summary>
    internal class Slot125SlotParams : MultiEngineSlotParams
    {
        public const int ScatterIconId = 1;
        public const int BonusIconId = 0;
        public const int WildIconId = 15;

        public Slot125SlotParams() : base(-1, -1)
        {
            FooterType = FooterType.SecondItemWin;
            SceneVersion = SceneVersion.V2;
        }

        protected override void DefineSlotParams()
        {
            Params.Add(new DefaultGraphicsSlotParams
            {
                SlotRows = 3,
                SlotColumns = 5,
                ScatterIcons = new List<IconDescr> { new IconDescr(ScatterIconId, 1) },
                BonusIcons = new List<IconDescr> { new IconDescr(BonusIconId, 1) },
                WildIcons = new List<IconDescr> { new IconDescr(WildIconId, 1) },
                ResourceConvention = new MultiEngineResourceNameConvention(),
                SceneVersion = SceneVersion
            });
        }

        protected override void DefineMapReels()
        {
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize, new WinLinesMapping(1, 30),
                new AlwaysActiveEngineDetector()));
        }

        protected override Size ViewReelsSize => new Size(5, 3);
    }
}
