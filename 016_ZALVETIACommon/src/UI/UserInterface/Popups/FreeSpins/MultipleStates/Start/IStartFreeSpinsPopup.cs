/*
 * Start-of-free-spins popup. It exposes its TransformModel and an OnOpened event, takes the spin
 * count, and shows either a default state or an additional-spins state.
 */
using System;
using Evtero.Models;

namespace ZALVETIA.Common.UI.UserInterface.Popups.FreeSpins.MultipleStates.Start
{
    public interface IStartFreeSpinsPopup
    {
        event Action OnOpened;

        TransformModel PopupTransformModel { get; }

        void SetFreeSpinsCount(int count);
        void ShowDefaultState();
        void ShowAdditionalFreeSpinsState();
    }
}
