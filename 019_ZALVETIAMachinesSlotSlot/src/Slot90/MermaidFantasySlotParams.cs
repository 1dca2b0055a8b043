/*
 * Sets up slot parameters for a 7-row, 6-column layout. It declares the long icons (the scatter
 * spans 2 cells, icons 3 to 5 span 6) and the two one-cell wilds, and it builds the matching icon
 * enumerator.
 */
using System.Collections.Generic;
using ContentSystem.Scenes;
using ReelsEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    class MermaidFantasySlotParams : LongIconsSlotParams
    {
        public MermaidFantasySlotParams()
        {
            SlotRows = 7;
            SlotColumns = 6;
            
            // Passed to the enumerator as offset; the enumerator adds one, giving a window of 6.
            OffSet = 5;

            LongIcons = new List<IconDescr>
            {
                new IconDescr(MermaidFantasyConstats.SCATTER_INDEX, 2),
                new IconDescr(3, 6),
                new IconDescr(4, 6),
                new IconDescr(5, 6)
            };

            WildIcons = new List<IconDescr>
            {
                new IconDescr(MermaidFantasyConstats.ORDINARY_WILD_INDEX, 1),
                new IconDescr(MermaidFantasyConstats.FRESPINS_WILD_INDEX, 1)
            };

            SceneVersion = SceneVersion.V3;
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new MermaidFantasyIconEnumerator(SlotColumns, SlotRows, LongIcons, OffSet);
        }
    }
}
