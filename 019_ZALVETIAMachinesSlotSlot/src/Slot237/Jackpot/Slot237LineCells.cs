/*
 * Line cells that use Y scaling and place the active cells vertically at the centre of the holder,
 * using the scale obtained for the holder width.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Slots.Common.ShiftedCounter;

namespace ZALVETIA.Machines.Slot.Slot.Slot237.Jackpot
{
    internal class Slot237LineCells: LineCells
    {
        public Slot237LineCells(Size holderSize, Size cellSize, int shiftDuration, 
            IEnumerable<GameComponent> availableTexts, CellPropsProvider cellPropsProvider)
        : base(holderSize, cellSize, shiftDuration, availableTexts, cellPropsProvider) { }

        protected override bool IsUseYScale => true;

        protected override void CenterVertically()
        {
            // For example, a holder 100 high with cells 40 high at scale 1.5 gives Y = (100 - 60)
            // / 2 = 20.
            _activeCells.SetPositionY((_holderSize.Height - _cellSize.Height * _activeCells.GetCellsScale(_holderSize.Width)) / 2f);
        }
    }
}
