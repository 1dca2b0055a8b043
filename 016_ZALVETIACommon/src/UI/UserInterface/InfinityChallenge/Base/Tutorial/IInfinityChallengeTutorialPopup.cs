/*
 * Declares a tutorial popup with a Unit result that raises a parameterless event named
 * LearnVideoOpen.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.ShowingProcessors;
using Evtero;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Tutorial
{
    public interface IInfinityChallengeTutorialPopup: IPopupV3<Unit>
    {
        event Action LearnVideoOpen;
    }
}
