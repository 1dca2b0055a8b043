/*
 * Supplies only the Slot45 graphics parameters on top of CommonComponentsBuilder. These describe a
 * halves layout with four rows and offset 4, a Slot45 wild enumerator, and the lists of wild and
 * long icons.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot45;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot45 game components
    /// </summary>
    public class Slot45Builder : CommonComponentsBuilder
    {
        #region GraphicsSlotParamsFactory

        /// <summary>
        /// Builds GraphicsSlotParams
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Every wild entry (2, 13, 14) also appears in LongIcons. The entries in both lists
            // and the wild enumerator all use the value 3, so keep them in step when changing any
            // of them.
            return new LongIconsSlotParams
            {
                SlotType = SlotType.Halves,
                SlotRows = 4,
                OffSet = 4,
                //For client's wild animation purpose
                WildEnumerator = new Slot45WildEnumerator(3),
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 3),
                    new IconDescr(13, 3),
                    new IconDescr(14, 3)
                },
                LongIcons = new List<IconDescr>
                {
                    new IconDescr(2, 3),
                    new IconDescr(3, 3),
                    new IconDescr(4, 3),
                    new IconDescr(13, 3),
                    new IconDescr(14, 3)
                }
            };
        }


        #endregion
    }
}
