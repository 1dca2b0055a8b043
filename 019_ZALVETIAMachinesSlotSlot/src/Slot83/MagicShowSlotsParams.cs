/*
 * Slot83 graphics settings: a V3 scene, no footer during the mini game, and wild icons 2, 3 and
 * 15. These include icon 3, which the reel-stop component looks for, and icon 15, which it swaps
 * in.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    internal class MagicShowSlotsParams : DefaultGraphicsSlotParams
    {
        public MagicShowSlotsParams()
        {
            SceneVersion = SceneVersion.V3;
            ShowFooterInMiniGame = false;
            WildIcons = new List<IconDescr>
            {
                new IconDescr(2, 1), 
                new IconDescr(3, 1),
                new IconDescr(15, 1)
            };
        }
    }
}
