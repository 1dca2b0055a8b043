using System.Collections.Generic;
using ContentSystem.Scenes;
using Evtero;
using ReelsEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot214
{
    /// <summary>
    /// Machine 214's engines: two slots of
    /// 5 reels by 3 rows side by side over a view of 10 reels (a cell's position is its row times 10 plus its reel), each
    /// with its own 20 lines; its characters' icons (2 and 15) are its wilds. Line counts and the scatter are invented.
    /// </summary>
    internal class Slot214SlotParams : MultiEngineSlotParams
    {
        public const int SlotsCount = 2;
        public const int SlotColumnsCount = 5;

        public Slot214SlotParams() : base(SlotColumnsCount, 3)
        {
            SceneVersion = SceneVersion.V3;
        }

        public override IResourceNameConvention CreateResourceConvention()
        {
            return new SeparatedResourceNameConvention();
        }

        protected override void DefineSlotParams()
        {
            for (var slot = 0; slot < SlotsCount; slot++)
            {
                Params.Add(new DefaultGraphicsSlotParams
                {
                    SlotColumns = SlotColumnsCount,
                    SlotRows = 3,
                    ScatterIcons = new List<IconDescr> { new IconDescr(1, 1) },
                    WildIcons = new List<IconDescr> { new IconDescr(2, 1), new IconDescr(15, 1) },
                    BonusIcons = new List<IconDescr>(),
                    ResourceConvention = new MultiEngineResourceNameConvention(),
                });
            }
        }

        protected override Size ViewReelsSize => new Size(SlotsCount * SlotColumnsCount, 3);

        protected override void DefineMapReels()
        {
            for (var slot = 0; slot < SlotsCount; slot++)
            {
                ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(slot * SlotColumnsCount, 0, SlotColumnsCount, 3), ViewReelsSize,
                    new WinLinesMapping(1 + slot * 20, 20)));
            }
        }
    }
}
