/*
 * Finds a state-holding node and three holder nodes inside it. Container returns the state-holding
 * node.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Scene.V3.Widgets;
using Evtero.Components;
using Evtero.Fsm;
using ZALVETIA.Common.UserInterface.Lobby.Items.Xmas;


namespace ZALVETIA.Common.UserInterface.Lobby.Items.Xmas
{
    [SceneResource("Lobby/sceneButtonsHolder.object")]
    [NotUniquePerMoment(2)]
    public class LobbyXmasButtonHolderUiControl : LobbyUiControl
    {
        protected ControlNode _xmasHolderStates;

        protected ControlNode _xmasNewButtonHolder;
        protected ControlNode _xmasOldButtonHolder;
        protected ControlNode _challengeButtonHolder;

        public override AbstractNode Container
        {
            get
            {
                return _xmasHolderStates;
            }
        }

        public LobbyXmasButtonHolderUiControl(AbstractNode root) : base(root)
        {
        }

        protected override void InitializeComponents()
        {
            // This must be assigned first, because the three lookups below search inside it rather
            // than in the whole scene object.
            this._xmasHolderStates = _sceneObject.FindById<ControlNode>("XmasHolderStates");

            // Each holder id is looked up only within XmasHolderStates, so a node with that id
            // elsewhere in the scene is not matched.
            this._xmasNewButtonHolder = this._xmasHolderStates.FindById<ControlNode>("XmasNewButtonHolder");
            this._xmasOldButtonHolder = this._xmasHolderStates.FindById<ControlNode>("XmasOldButtonHolder");
            this._challengeButtonHolder = this._xmasHolderStates.FindById<ControlNode>("ChallengeButtonHolder");
            base.InitializeComponents();
        }
    }
}
