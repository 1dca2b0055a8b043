/*
 * Drives the shrinking mission card's scene. Its nodes are looked up once by id: the root first,
 * then the card under the root, then the card's button. Each method sends one of the States event
 * names to a node's state machine: the card takes idle, hide and shrink, and only the root takes
 * mega. ShrinkAsync is the awaitable form of the shrink event, while MissionCard_Shrink sends the
 * same event without waiting for it to play.
 */
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission
{
    /// <summary>
    /// The mission card that shrinks onto the board once its mission starts; its button opens the
    /// mission again. Scene path and node names in the mission popup's form.
    /// </summary>
    [SceneResource("{1}/MissionPopup/sceneShrinkingCard.object")]
    public class InfinityChallengeShrinkingCard : UiControl, IInfinityChallengeShrinkingCard
    {
        /// <summary>
        /// These are the event names the methods below send: idle, hide and shrink go to the card's
        /// state machine, and mega goes to the root's.
        /// </summary>
        public static class States
        {
            public const string Idle = "idle";
            public const string Hide = "hide";
            public const string Shrink = "shrink";
            public const string Mega = "mega";
        }

        protected ControlNode _sceneShrinkingCardRoot;
        protected ControlNode _missionCard;
        protected ButtonNode _missionCardButton;

        public InfinityChallengeShrinkingCard(AbstractNode node) : base(node)
        {
        }

        /// <summary>
        /// This exposes the card node, not the scene root, so callers that move or animate it act
        /// on the card alone.
        /// </summary>
        public ContainerNode CardNode => _missionCard;

        public ButtonNode MissionCardButton => _missionCardButton;

        /// <summary>
        /// Ends when the card's shrink state has played.
        /// </summary>
        public Task ShrinkAsync() => _missionCard.PostStateMachineEventAsync(States.Shrink);

        public void MissionCard_Idle() => _missionCard.StateMachine.SendEvent(States.Idle);

        public void MissionCard_Hide() => _missionCard.StateMachine.SendEvent(States.Hide);

        public void MissionCard_Shrink() => _missionCard.StateMachine.SendEvent(States.Shrink);

        public void SceneShrinkingCardRoot_Mega() => _sceneShrinkingCardRoot.StateMachine.SendEvent(States.Mega);

        protected override void InitializeComponents()
        {
            // The lookups go down the tree, so each find searches only inside the node found
            // before it. All three fields are set before base.InitializeComponents runs.
            _sceneShrinkingCardRoot = _sceneObject.FindById<ControlNode>("sceneShrinkingCardRoot");
            _missionCard = _sceneShrinkingCardRoot.FindById<ControlNode>("missionCard");
            _missionCardButton = _missionCard.FindById<ButtonNode>("missionCardButton");
            base.InitializeComponents();
        }
    }
}
