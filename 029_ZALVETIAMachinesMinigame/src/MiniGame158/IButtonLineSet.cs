/*
 * Maps between line ids, button ids and button indices across a set of lines, and exposes their
 * count.
 */
using System.Collections.Generic;
namespace ZALVETIA.Machines.Minigame.MiniGame158
{
    public interface IButtonLineSet
    {
        int Count { get; }
        IList<int> GetButtonsOnLine(int lineId);

        /// <summary>
        /// Takes only the button id, while GetButtonId also needs the line.
        /// </summary>
        int GetButtonIndex( int buttonId);
        int GetButtonId(int lineId, int buttonIndex);
    }
}
