using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Slots.Common.ShiftedCounter;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.Jackpot
{
    /// <summary>
    /// A jackpot's counter in two fonts (the jackpot panel is its caller): the base game's texts and the free
    /// spins' ones, each a line of cells on the same holder; a value shows on the line of the mode set, the other hidden.
    /// </summary>
    internal class Slot174LineCells : LineCells
    {
        private readonly LineCells _freeSpinLine;
        private readonly List<GameComponent> _texts;
        private readonly List<GameComponent> _freeSpinTexts;
        private bool _isFreeSpinMode;

        public Slot174LineCells(Size holderSize, Size cellSize, int shiftDuration, IEnumerable<GameComponent> availableTexts,
            IEnumerable<GameComponent> freeSpinTexts, CellPropsProvider cellPropsProvider)
            : this(holderSize, cellSize, shiftDuration, availableTexts.ToList(), freeSpinTexts.ToList(), cellPropsProvider)
        {
        }

        private Slot174LineCells(Size holderSize, Size cellSize, int shiftDuration, List<GameComponent> texts,
            List<GameComponent> freeSpinTexts, CellPropsProvider cellPropsProvider)
            : base(holderSize, cellSize, shiftDuration, texts, cellPropsProvider)
        {
            _texts = texts;
            _freeSpinTexts = freeSpinTexts;
            _freeSpinLine = new LineCells(holderSize, cellSize, shiftDuration, freeSpinTexts, cellPropsProvider);
        }

        /// <summary>The free spins' font (true) or the base game's; the next value shows on it.</summary>
        public void SetFreeSpinMode(bool isFreeSpinMode)
        {
            _isFreeSpinMode = isFreeSpinMode;
        }

        public override AbstractIntervalAction GetShiftAction(double value)
        {
            var hidden = _isFreeSpinMode ? _texts : _freeSpinTexts;
            return new SequenceInterval(
                new FuncIntervalAction(() => hidden.ForEach(text => text.Visible = false), false),
                _isFreeSpinMode ? _freeSpinLine.GetShiftAction(value) : base.GetShiftAction(value));
        }
    }
}
