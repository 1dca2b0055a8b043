/*
 * Event argument types for the scatter flow: one carries the chosen selection index, and the other
 * carries the win flag, the win amount and the ScatterMiniGameMessage response. The constructors
 * set every value once, and the values are read-only afterwards.
 */
using Evtero.Events;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    using System;
    using Slots.Common.API.Model.Machine;

    public class SelectedScatterEventArgs : EventArgs
    {
        public int Selection { get; private set; }

        public SelectedScatterEventArgs(int selection)
        {
            Selection = selection;
        }
    }

    public class ScatterFinishedEventArgs : EventArgs
    {
        public long WinAmount { get; private set; }
        public bool IsWin { get; private set; }
        public ScatterMiniGameMessage Response { get; private set; }

        public ScatterFinishedEventArgs(bool isWin, long winAmount, ScatterMiniGameMessage response)
        {
            IsWin = isWin;
            WinAmount = winAmount;
            Response = response;
        }
    }
}
