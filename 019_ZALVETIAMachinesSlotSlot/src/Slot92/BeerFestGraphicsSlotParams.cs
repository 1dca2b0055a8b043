/*
 * Layout settings for the BeerFest reels: four rows, an offset of two, a list of long icons and a
 * list of wild icons. Indices 13, 14, 15 and 27 appear in both lists. CreateIconEnumerator hands
 * the long icon list to BeerFestIconEnumerator, which uses their indices to decide which tapes get
 * remapped.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.LongIcons;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot92
{
    internal class BeerFestGraphicsSlotParams : LongIconsSlotParams
    {
        public BeerFestGraphicsSlotParams()
        {
            SlotRows = 4;

            OffSet = 2;
            LongIcons = new List<IconDescr>
            {
                new IconDescr(3, 2),
                new IconDescr(4, 2),
                new IconDescr(5, 2),
                new IconDescr(6, 2),
                new IconDescr(7, 2),
                new IconDescr(13, 2),
                new IconDescr(14, 2),
                new IconDescr(15, 2),
                new IconDescr(27, 2)
            };

            WildIcons = new List<IconDescr>
            {
                new IconDescr(2, 1),
                new IconDescr(13, 2),
                new IconDescr(14, 2),
                new IconDescr(15, 2),
                new IconDescr(27, 2)
            };
        }

        /// <summary>
        /// Columns come from the base params, and the rows are the four set in the constructor.
        /// </summary>
        public override IIconEnumerator CreateIconEnumerator()
        {
            return new BeerFestIconEnumerator(SlotColumns, SlotRows, LongIcons);
        }
    }
}
