/*
 * Slot93 reel settings: four rows and WinBanana as the only long icon, described with 2. It also
 * selects V3 scenes and an enumerator that gets the columns, rows and long icon list.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    internal class Slot93SlotParams : LongIconsSlotParams
    {
        public Slot93SlotParams()
        {
            SlotRows = 4;
            LongIcons = new List<IconDescr>
            {
                new IconDescr((int)Slot93IconIndexes.WinBanana, 2),
            };

            SceneVersion = SceneVersion.V3;
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new Slot93IconEnumerator(SlotColumns, SlotRows, LongIcons);
        }
    }
}
