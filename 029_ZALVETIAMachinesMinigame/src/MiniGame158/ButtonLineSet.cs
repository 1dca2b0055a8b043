/*
 * Answers button queries across several lines by handing each one to an IButtonSet. It picks the
 * set by matching LineId or by checking which set's id range contains the button.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Minigame.MiniGame158
{
    public class ButtonLineSet : IButtonLineSet
    {
        private readonly IList<IButtonSet> _buttons;
        public int Count { get; }

        public ButtonLineSet(IList<IButtonSet> buttons)
        {
            _buttons = buttons;
            // Count is the number of lines, fixed at construction.
            Count = buttons.Count;
        }

        public IList<int> GetButtonsOnLine(int lineId)
        {
            return _buttons.First(x => x.LineId == lineId).ButtonList;
        }

        public int GetButtonIndex(int buttonId)
        {
            // First throws InvalidOperationException when no set contains the id; if ranges
            // overlap, the earliest set in the list answers.
            return _buttons.First(x => x.Contains(buttonId)).GetButtonIndex(buttonId);
        }

        public int GetButtonId(int lineId, int buttonIndex)
        {
            return _buttons.First(x => x.LineId == lineId).GetButtonId(buttonIndex);
        }
    }
}
