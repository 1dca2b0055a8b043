/*
 * End-of-free-spins popup. It exposes its root as a GameComponent and an OnOpened event. Callers
 * set the spin count and win amount, pick the win or lose state, and call OnNavigateBack, which
 * returns a bool.
 */
using System;
using Evtero.Components;

namespace ZALVETIA.Common.UI.UserInterface.Popups.FreeSpins.MultipleStates.End
{
    public interface IEndFreeSpinsPopup
    {
        GameComponent RootAsGameComponent { get; }

        event Action OnOpened;

        void SetFreeSpinCount(int count);
        void SetWinAmount(double amount);
        void ShowWinState();
        void ShowLoseState();
        bool OnNavigateBack();
    }
}
