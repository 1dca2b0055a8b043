using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot101
{
    /// <summary>
    /// Machine 101's icons: its super symbols as the parameters give them; a cell a cut super symbol leaves takes the
    /// parameters' correction icon, never a mystery or a stacked icon (which would start a reveal or a stacked reel's
    /// effect of their own), else the reel's index (a reading).
    /// </summary>
    internal class Slot101Enumerator : SymbolEnumerator
    {
        public Slot101Enumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction,
            List<int> mysteryIconIds, IStackedIconsSlotParams parameters)
            : base(reelCount, lineCount, symbols, Correct(correctFunction, mysteryIconIds.Concat(parameters.StackedIcons.Select(icon => icon.IconIndex)).ToList()))
        {
        }

        private static Func<int, int> Correct(Func<int, int> correctFunction, List<int> excludedIcons)
        {
            return reel =>
            {
                var icon = correctFunction(reel);
                return excludedIcons.Contains(icon) ? reel : icon;
            };
        }
    }
}
