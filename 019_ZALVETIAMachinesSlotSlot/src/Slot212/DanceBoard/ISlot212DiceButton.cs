/*
 * Declares a dice button that raises ButtonClicked and asynchronously shows itself in an integer
 * state or hides.
 */
using System;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard
{
    public interface ISlot212DiceButton
    {
        event Action ButtonClicked;

        Task ShowButtonAsync(int state);
        Task HideButtonAsync();
    }
}
