/*
 * Holds one line of consecutive button ids from min to max inclusive, and converts between an id
 * and its zero-based position on that line.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Minigame.MiniGame158
{
    public class ButtonSet : IButtonSet
    {
        private readonly int _min;
        private readonly int _max;

        public IList<int> ButtonList { get; }
        public int LineId { get; }

        public ButtonSet(int lineId, int min, int max)
        {
            _min = min;
            _max = max;
            LineId = lineId;
            // The count is inclusive: min 5 and max 8 give [5, 6, 7, 8], so GetButtonIndex(7)
            // returns 2 and GetButtonId(2) returns 7. Neither conversion checks the range.
            var count = _max - _min + 1;
            ButtonList = Enumerable.Range(_min, count).ToArray();
        }

        public bool Contains(int buttonId)
        {
            return buttonId >= _min && buttonId <= _max;
        }

        public int GetButtonIndex(int id)
        {
            return id - _min;
        } 
        
        public int GetButtonId(int buttonIndex)
        {
            return _min + buttonIndex;
        }
    }
}
