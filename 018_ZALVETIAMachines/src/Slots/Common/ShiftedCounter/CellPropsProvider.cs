using System.Collections.Generic;

namespace Slots.Common.ShiftedCounter
{
    /// <summary>
    /// The cells of a shifted counter by character: a character whose glyph is narrower than its cell (as '1') draws the
    /// cells after it closer by a share of the cell's width (its shift; none unless set).
    /// </summary>
    public class CellPropsProvider
    {
        private readonly Dictionary<char, float> _cellShifts = new Dictionary<char, float>();

        /// <summary>The same provider, the cells of that character shifted by that share of a cell's width.</summary>
        public CellPropsProvider WithCellShift(char symbol, float shift)
        {
            _cellShifts[symbol] = shift;
            return this;
        }

        /// <summary>The share of a cell's width that the cells after that character move closer by.</summary>
        public float GetCellShift(char symbol)
        {
            return _cellShifts.TryGetValue(symbol, out var shift) ? shift : 0f;
        }
    }
}
