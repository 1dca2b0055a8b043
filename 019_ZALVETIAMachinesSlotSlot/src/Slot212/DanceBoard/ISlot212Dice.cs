/*
 * Declares an awaitable dice drop for a color id and value, and a call that hides the dice.
 */
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard
{
    public interface ISlot212Dice
    {
        Task DropDiceAsync(int colorId, int value);
        void HideDice();
    }
}
