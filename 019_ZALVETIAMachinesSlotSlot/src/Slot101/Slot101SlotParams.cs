/*
 * Sets up Slot101's reel layout and icon lists: four rows, the super symbols, the wild icons, the
 * low icons from Slot101Constants, and H5 as the single stacked icon. CreateIconEnumerator then
 * passes these values, the mystery icon ids and this object itself to a Slot101Enumerator.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using static ZALVETIA.Machines.Slot.Slot.Slot101.Slot101Constants;

namespace ZALVETIA.Machines.Slot.Slot.Slot101
{
    internal class Slot101SlotParams : SymbolIconsSlotParams, IStackedIconsSlotParams
    {
        public List<IconDescr> StackedIcons { get; set; }

        public Slot101SlotParams()
        {
            SlotRows = 4;
            SuperSymbols = new List<Symbol>
            {
                new Symbol(H5, 4, 1),
                new Symbol(H4, 2, 1),
                new Symbol(WS, 4, 1)
            };

            WildIcons = new List<IconDescr>
            {
                new IconDescr(H5, 1),
                new IconDescr(W1, 1),
                new IconDescr(W2, 1),
                new IconDescr(WS, 4)
            };

            LowIcons = Slot101Constants.LowIcons;
            
            StackedIcons = new List<IconDescr>
            {
                new IconDescr(H5, 4)
            };
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            // This object is passed as the last argument, so the enumerator receives a reference
            // to every value set here, StackedIcons included, along with the individual arguments.
            return new Slot101Enumerator(SlotColumns, SlotRows, SuperSymbols, CorrectionFunc, Slot101Constants.MysteryIconIds, this);
        }
    }
}
