/*
 * Declares a free-spins start popup exposing a transform model, an opened event, a count setter
 * and two state switches.
 */
using System;
using Evtero.Models;

namespace ZALVETIA.Common.UI.UserInterface.Popups.FreeSpins.Start
{
    public interface IStartFreeSpinsPopup
    {
        event Action OnOpened;
        
        TransformModel TransformModel { get; }

        void SetFreeSpinsCount(int count);

        void SetDefaultState();
        void SetAdditionalFreeSpinsState();
    }
}
