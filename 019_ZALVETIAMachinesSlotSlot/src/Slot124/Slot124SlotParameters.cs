/*
 * Configures a six-column, four-row reel layout and fills the icon groups that the base slot
 * parameters expose: super symbols, wild, low and scatter icons. CreateIconEnumerator passes the
 * same columns, rows and super symbol list, plus the inherited CorrectionFunc, to
 * Slot124SymbolEnumerator, so changes to those values also change what the reels enumerate.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot124
{
    internal class Slot124SlotParameters : SymbolIconsSlotParams
    {
        public Slot124SlotParameters()
        {
            SlotColumns = 6;
            SlotRows = 4;
            // The seven super symbols and the seven wild icons use the same icon ids, 2 and 14
            // through 19, and each one is paired with 4.
            SuperSymbols = new List<Symbol>()
            {
                new Symbol(2, 4, 1),
                new Symbol(14, 4, 1),
                new Symbol(15, 4, 1),
                new Symbol(16, 4, 1),
                new Symbol(17, 4, 1),
                new Symbol(18, 4, 1),
                new Symbol(19, 4, 1),
            };
            WildIcons = new List<IconDescr>()
            {
                new IconDescr(2, 4),
                new IconDescr(14, 4),
                new IconDescr(15, 4),
                new IconDescr(16, 4),
                new IconDescr(17, 4),
                new IconDescr(18, 4),
                new IconDescr(19, 4),
            };
            // Enumerable.Range(6, 7) takes a start and a count, so it yields the seven ids 6
            // through 12 inclusive.
            LowIcons = Enumerable.Range(6, 7).ToList();
            ScatterIcons = new List<IconDescr>()
            { 
                new IconDescr(1, 1),
            };
            FooterType = FooterType.MachineName;
            SceneVersion = SceneVersion.V2;
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new Slot124SymbolEnumerator(SlotColumns, SlotRows, SuperSymbols, CorrectionFunc);
        }
    }
}
