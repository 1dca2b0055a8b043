using System;
using Evtero.Models;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.Popups.StartSlot.V2
{
    /// <summary>
    /// The popup a slot shows as it starts: it plays the named start animation and closes with true
    /// once the animation is done.
    /// </summary>
    public interface IStartSlotPopup : IPopup<bool>
    {
        TransformModel TransformModel { get; }

        event Action OnOpened;

        void Init(SpinResponse spinResponse, string animName, bool isPossibleClose);
    }
}
