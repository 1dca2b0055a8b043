/*
 * A scatter game-choice popup: Initialize prepares it, Scene is shown, and the assignable Finished
 * callback receives the chosen game.
 */
using System;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using Evtero.Components;

namespace ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract
{
    public interface IScatterPopup
    {
        GameComponent Scene { get; }

        Action<GameSelected> Finished { get; set; }

        bool IsShowFromCenter { get; }

        void Initialize();
    }
}
