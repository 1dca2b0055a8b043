/*
 * Controls the feature's lobby button, built from the named scene resource, and exposes it through
 * IFeatureLobbyButton as the control itself and its inner button. The lifecycle setters turn that
 * interface's states into on and off events for the badge state machines. Each setter touches one
 * badge only, so SetReadyState clears the loading badge but leaves the lock or maintenance badge
 * as it was. The remaining public methods send single state events to the button, the badges and
 * the lock tooltip. InitializeComponents must fill the node fields before any of these methods are
 * called.
 */
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.Lobby.Items;

namespace ZALVETIA.Common.UI.UserInterface.TreasureHunt
{
    [SceneResource("FeaturesIcons/TreasureHuntIcon/sceneTreasureHuntBtn.object")]
    public class TreasureHuntLobbyButtonUiControl : UiControl, IFeatureLobbyButton
    {
        protected ButtonNode _btn;
        protected ControlNode _maintenanceBadge;
        protected ControlNode _lockBadge;
        protected ControlNode _lockIndicationTooltip;
        protected ControlNode _loadingBadge;
        protected ColorCorrectionNode _movieClip25;
        protected BitmapTextNode _level;

        public TreasureHuntLobbyButtonUiControl(AbstractNode rootNode) : base(rootNode) { }

        /// <summary>
        /// The control itself serves as the container node that the lobby places.
        /// </summary>
        public ContainerNode Node { get { return this; } }

        public ButtonNode Button { get { return _btn; } }

        /// <summary>
        /// Only SetReadyState turns the loading badge off again.
        /// </summary>
        public void SetLoadingState()
        {
            LoadingBadge_On();
        }

        public void SetReadyState()
        {
            LoadingBadge_Off();
        }

        public void SetCompleteState()
        {
        }

        /// <summary>
        /// The loading badge is not cleared here, so a button still loading would show both badges.
        /// </summary>
        public void SetMaintenanceState()
        {
            MaintenanceBadge_On();
        }

        public void SetLockedState()
        {
            LockBadge_On();
        }

        /// <summary>
        /// These constants hold the same strings that the wrapper methods send as literals.
        /// </summary>
        public static class States
        {
            public const string NoSoundHover = "noSoundHover";
            public const string YesSoundHover = "yesSoundHover";
            public const string Up = "up";
            public const string Dis = "dis";
            public const string Completed = "completed";
            public const string Off = "off";
            public const string On = "on";
            public const string Init = "init";
            public const string Show = "show";
            public const string Hide = "hide";
        }

        /// <summary>
        /// The two hover events choose which hover state the button's state machine enters.
        /// </summary>
        public void Btn_NoSoundHover()
        {
            _btn.StateMachine.SendEvent("noSoundHover");
        }

        public void Btn_YesSoundHover()
        {
            _btn.StateMachine.SendEvent("yesSoundHover");
        }

        public void Btn_Up()
        {
            _btn.StateMachine.SendEvent("up");
        }

        public void Btn_Dis()
        {
            _btn.StateMachine.SendEvent("dis");
        }

        public void Btn_Completed()
        {
            _btn.StateMachine.SendEvent("completed");
        }

        public void MaintenanceBadge_Off()
        {
            _maintenanceBadge.StateMachine.SendEvent("off");
        }

        public void MaintenanceBadge_On()
        {
            _maintenanceBadge.StateMachine.SendEvent("on");
        }

        public void LockBadge_Off()
        {
            _lockBadge.StateMachine.SendEvent("off");
        }

        public void LockBadge_On()
        {
            _lockBadge.StateMachine.SendEvent("on");
        }

        /// <summary>
        /// The lock tooltip has separate init, show and hide events.
        /// </summary>
        public void LockIndicationTooltip_Init()
        {
            _lockIndicationTooltip.StateMachine.SendEvent("init");
        }

        public void LockIndicationTooltip_Show()
        {
            _lockIndicationTooltip.StateMachine.SendEvent("show");
        }

        public void LockIndicationTooltip_Hide()
        {
            _lockIndicationTooltip.StateMachine.SendEvent("hide");
        }

        public void LoadingBadge_Off()
        {
            _loadingBadge.StateMachine.SendEvent("off");
        }

        public void LoadingBadge_On()
        {
            _loadingBadge.StateMachine.SendEvent("on");
        }

        protected override void InitializeComponents()
        {
            // The first five lookups search the whole scene object.
            _btn = _sceneObject.FindById<ButtonNode>("btn");
            _maintenanceBadge = _sceneObject.FindById<ControlNode>("maintenanceBadge");
            _lockBadge = _sceneObject.FindById<ControlNode>("lockBadge");
            _lockIndicationTooltip = _sceneObject.FindById<ControlNode>("lockIndicationTooltip");
            _loadingBadge = _sceneObject.FindById<ControlNode>("loadingBadge");
            // These two lookups search inside _btn and _lockIndicationTooltip, so they must come
            // after those fields are set.
            _movieClip25 = _btn.FindById<ColorCorrectionNode>("MovieClip25");
            _level = _lockIndicationTooltip.FindById<BitmapTextNode>("level");
            // The base initialization runs only after all node fields are resolved.
            base.InitializeComponents();
        }
    }
}
