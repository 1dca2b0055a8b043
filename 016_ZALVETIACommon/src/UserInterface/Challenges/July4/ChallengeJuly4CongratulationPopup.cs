using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Challenges.July4
{
    /// <summary>
    /// The summary of the July 4th (Liberty) chase once it is over: the congratulations text when its missions
    /// were all completed, the ended text otherwise. The cross button closes it.
    /// </summary>
    [SceneResource("ChallengesJuly4/ChallengesJuly4CongratulationPopUp/congratulationsPopup.object")]
    public class ChallengeJuly4CongratulationPopup : PopupV3<bool>, IChallengeChaseSummaryPopup
    {
        protected ContainerNode _popup;
        protected ControlNode _textStatesContainer;
        protected ButtonNode _closeBtn;
        protected ButtonNode _xBtn;

        public ChallengeJuly4CongratulationPopup(ContainerNode root) : base(root)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _xBtn.Clicked += Close;
        }

        public void InitializeData(ChallengeSummary summary)
        {
            if (summary.CompletedMissions >= summary.MissionsToComplete)
                TextStatesContainer_Congratulations();
            else
                TextStatesContainer_ChallengeEnded();
        }

        public void TextStatesContainer_Congratulations()
        {
            _textStatesContainer.StateMachine.SendEvent(States.Congratulations);
        }

        public void TextStatesContainer_ChallengeEnded()
        {
            _textStatesContainer.StateMachine.SendEvent(States.ChallengeEnded);
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            _popup = _sceneObject.FindById<ContainerNode>("popup");
            _textStatesContainer = _popup.FindById<ControlNode>("textStatesContainer");
            _closeBtn = _popup.FindById<ButtonNode>("CloseBtn");
            _xBtn = _popup.FindById<ButtonNode>("xBtn");
            base.InitializeComponents();
        }

        public static class States
        {
            public const string Congratulations = "congratulations";
            public const string ChallengeEnded = "challengeEnded";
            public const string Up = "up";
        }
    }
}
