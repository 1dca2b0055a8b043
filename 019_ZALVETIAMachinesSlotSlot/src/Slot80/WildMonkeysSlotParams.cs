/*
 * Configures the Wild Monkeys slot by marking icon 2 and icons 11 through 23 as wilds, selecting
 * the V3 scene version, and supplying an icon enumerator sized by the slot's columns and rows.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.ReelsSceneObjects;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    internal class WildMonkeysSlotParams : DefaultGraphicsSlotParams
    {
        public WildMonkeysSlotParams()
        {
            // Fourteen wild descriptors; indexes 3 to 10 are not in the list.
            WildIcons = new List<IconDescr>()
            {
                new IconDescr(2),
                new IconDescr(11),
                new IconDescr(12),
                new IconDescr(13),
                new IconDescr(14),
                new IconDescr(15),
                new IconDescr(16),
                new IconDescr(17),
                new IconDescr(18),
                new IconDescr(19),
                new IconDescr(20),
                new IconDescr(21),
                new IconDescr(22),
                new IconDescr(23)
            };
            
			SceneVersion = ContentSystem.Scenes.SceneVersion.V3;
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new WildMonkeysIconEnumerator(SlotColumns, SlotRows);
        }
    }
}
