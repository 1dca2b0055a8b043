/*
 * Declares a popup contract with a Unit result. Its InitializeData takes a board reward and a
 * board type, and it exposes a container node for benefits.
 */
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.ShowingProcessors;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.WelcomeBoard
{
    public interface IInfinityChallengeWelcomeBoardPopup : IPopupV3<Unit>
    {
        void InitializeData(BoardReward reward, InfinityChallengeBoardType type);
        ContainerNode BenefitHolder { get; }
    }
}
