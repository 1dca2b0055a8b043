/*
 * Lets a caller await the end of an auto-play game, with an async JackpotWon event taking an int.
 */
using System;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Minigame
{
    interface IAutoPlayGameAwaiter
    {
        event Func<int, Task> JackpotWon;

        Task WaitForGameFinishAsync();
    }
}
