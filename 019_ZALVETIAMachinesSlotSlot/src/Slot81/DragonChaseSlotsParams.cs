using System.Collections.Generic;
using ReelsEngine;
using ContentSystem.Scenes;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    internal class DragonChaseSlotsParams : DefaultGraphicsSlotParams
    {
        public DragonChaseSlotsParams()
        {
            // Four rows on the V3 scene form its components look up (nodes); the column count
            // comes from the base class.
            SlotRows = 4;

            WildIcons = new List<IconDescr>
            {
                new IconDescr(2, 1) { Props = new[] { "wild" } },
            };

            SceneVersion = SceneVersion.V3;
            ShowFooterInMiniGame = false;
        }

        /// <summary>
        /// The enumerator is built from the current column and row counts, so those must be set
        /// first.
        /// </summary>
        public override IIconEnumerator CreateIconEnumerator()
        {
            return new DragonChaseIconEnumerator(SlotColumns, SlotRows);
        }
    }
}
