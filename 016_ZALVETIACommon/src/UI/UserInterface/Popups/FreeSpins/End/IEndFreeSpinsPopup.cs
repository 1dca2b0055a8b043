/*
 * Declares a free-spins end popup with a root component, an opened event, count and win setters,
 * and back navigation that returns a bool.
 */
using System;
using Evtero;
using Evtero.Components;

namespace ZALVETIA.Common.UI.UserInterface.Popups.FreeSpins.End
{
    public interface IEndFreeSpinsPopup
    {
        GameComponent Root { get; }

        event Action OnOpened;

        void SetFreeSpinCount(int count);
        void SetWinAmount(double amount);
        
        void SetDefaultState();
        bool OnNavigateBack();
    }
}
