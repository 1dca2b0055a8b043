/*
 * A lobby feature button whose states are shown by sending events to child state machines. Loading
 * and ready switch the loading badge on and off, maintenance and locked switch their badges on,
 * and complete moves the button itself. InitializeComponents must fill the nodes before any setter
 * runs. No setter here turns the maintenance or lock badge off again. Subclasses reuse all of this
 * with only a different scene.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items
{
    /// <summary>
    /// The running chase's button in the lobby (the chase factory creates it for the autumn
    /// chase): its badges show the states the feature sets (loading, maintenance, locked), and
    /// the button shows the chase complete.
    /// </summary>
    [SceneResource("FeaturesIcons/AutumnChaseIcon/sceneAutumnChaseBtn.object")]
    public class LobbyAutumnChaseButton : UiControl, IFeatureLobbyButton
    {
        protected ButtonNode _btn;
        protected ControlNode _maintenanceBadge;
        protected ControlNode _lockBadge;
        protected ControlNode _loadingBadge;

        public LobbyAutumnChaseButton(AbstractNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// The control is its own root node.
        /// </summary>
        public ContainerNode Node => this;

        public ButtonNode Button => _btn;

        public void SetLoadingState() => _loadingBadge.StateMachine.SendEvent(States.On);

        /// <summary>
        /// Ready only turns the loading badge off; the other badges are left as they are.
        /// </summary>
        public void SetReadyState() => _loadingBadge.StateMachine.SendEvent(States.Off);

        public void SetCompleteState() => _btn.StateMachine.SendEvent(States.Completed);

        public void SetMaintenanceState() => _maintenanceBadge.StateMachine.SendEvent(States.On);

        public void SetLockedState() => _lockBadge.StateMachine.SendEvent(States.On);

        /// <summary>
        /// Btn_Up is not part of IFeatureLobbyButton; it only sends "up" to the button.
        /// </summary>
        public void Btn_Up() => _btn.StateMachine.SendEvent(States.Up);

        protected override void InitializeComponents()
        {
            _btn = _sceneObject.FindById<ButtonNode>("btn");
            _maintenanceBadge = _sceneObject.FindById<ControlNode>("maintenanceBadge");
            _lockBadge = _sceneObject.FindById<ControlNode>("lockBadge");
            _loadingBadge = _sceneObject.FindById<ControlNode>("loadingBadge");
            base.InitializeComponents();
        }

        /// <summary>
        /// These are the event names sent to the button's and badges' state machines.
        /// </summary>
        public static class States
        {
            public const string Up = "up";
            public const string Completed = "completed";
            public const string Off = "off";
            public const string On = "on";
        }
    }
}
