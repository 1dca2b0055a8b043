/*
 * Shows the swap-ready popup and resolves it with a bool: true when the swap button is clicked,
 * false for "not now". InitializeComponents finds the switch node and both buttons beneath it, and
 * OnInitialize wires their clicks to Close, so it relies on those fields being set. The remaining
 * public methods only send events to the switch or button state machines, for example to change
 * the popup layout or disable the "not now" button.
 */
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2.Swap
{
    [SceneResource("DailyQuests/SwapPopups/readyPopup.object")]
    public class Challenges2SwapReadyPopup : PopupV3Layout<bool>
    {
        #region Fields & properties

        protected ControlNode _popUpSwitch;
        protected ButtonNode _swapBtn;
        protected ButtonNode _notNowBtn;

        #endregion

        #region States

        /// <summary>
        /// The "up" state is shared by both buttons, but only the "not now" button has a method for
        /// the "dis" state.
        /// </summary>
        public static class States
        {
            public const string Default = "default";
            public const string WithProgress = "withProgress";
            public const string Up = "up";
            public const string Dis = "dis";
        }

        public void PopUpSwitch_Default()
        {
            _popUpSwitch.StateMachine.SendEvent("default");
        }

        public void PopUpSwitch_WithProgress()
        {
            _popUpSwitch.StateMachine.SendEvent("withProgress");
        }

        public void SwapBtn_Up()
        {
            _swapBtn.StateMachine.SendEvent("up");
        }

        public void NotNowBtn_Up()
        {
            _notNowBtn.StateMachine.SendEvent("up");
        }

        public void NotNowBtn_Dis()
        {
            _notNowBtn.StateMachine.SendEvent("dis");
        }
        #endregion


        public Challenges2SwapReadyPopup(ContainerNode root) : base(root)
        {

        }

        #region Overrides

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Each button closes the popup with a fixed result, and that value becomes the popup's
            // bool outcome.
            _swapBtn.Clicked += () => Close(true);
            _notNowBtn.Clicked += () => Close(false);
        }
        #endregion

        protected override void InitializeComponents()
        {
            _popUpSwitch = _sceneObject.FindById<ControlNode>("PopUpSwitch");
            // Both buttons are looked up under PopUpSwitch, not under the scene root.
            _swapBtn = _popUpSwitch.FindById<ButtonNode>("SwapBtn");
            _notNowBtn = _popUpSwitch.FindById<ButtonNode>("notNowBtn");
            base.InitializeComponents();
        }
    }
}
