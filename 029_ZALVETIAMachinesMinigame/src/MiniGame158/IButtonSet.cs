/*
 * Contract for one line's buttons: its line id, a list of button ids, a membership test and
 * conversion between id and index.
 */
using System.Collections.Generic;
namespace ZALVETIA.Machines.Minigame.MiniGame158
{
    public interface IButtonSet
    {
        IList<int> ButtonList { get; }
        int LineId { get; }
        bool Contains(int buttonId);

        int GetButtonIndex(int id);
        int GetButtonId( int buttonIndex);
    }
}
