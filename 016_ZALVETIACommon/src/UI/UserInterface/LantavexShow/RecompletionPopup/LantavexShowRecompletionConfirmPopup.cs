/*
 * Backs the confirmation popup shown before a recompletion claim, with a claim button, a close
 * button, a star balance text and a state machine with one state per chest. OnInitialize forwards
 * the two button clicks to CloseClicked and ClaimClicked. StarsBalance only writes the balance
 * text. The chest states are changed only when a caller invokes one of the PotStates methods.
 */
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.StarConverter;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Scene.V3.Layout;
using System;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.LantavexShow.RecompletionPopup
{
    [SceneResource("LantavexShow/RecompletionPopup/tooltipPopup.object")]
    public class LantavexShowRecompletionConfirmPopup : UiControl, ICollectiblesRecompletionPopupUiControl, IDisposable
    {
        /// <summary>
        /// The chest names match the chest type ids used by the star converter chest factory and
        /// the tooltip content, from 3 to 24, with 6 and 9 to 20 absent.
        /// </summary>
        public static class States
        {
            public const System.String Up = @"up";
            public const System.String Chest21 = @"chest21";
            public const System.String Chest22 = @"chest22";
            public const System.String Chest3 = @"chest3";
            public const System.String Chest4 = @"chest4";
            public const System.String Chest7 = @"chest7";
            public const System.String Chest5 = @"chest5";
            public const System.String Chest8 = @"chest8";
            public const System.String Chest23 = @"chest23";
            public const System.String Chest24 = @"chest24";
        }

        // Nodes.

        protected ButtonNode _claimBtn;
        /// <summary>
        /// Its states are switched only by the PotStates methods, so this class never picks a chest
        /// on its own.
        /// </summary>
        protected ControlNode _potStates;
        protected BitmapTextNode _starsAmount;
        protected ButtonNode _closeBtn;

        // Outputs.

        public event Action CloseClicked;
        public event Action ClaimClicked;

        // Inputs.

        public int StarsBalance
        {
            // The property has no getter, so the shown amount cannot be read back and must be set
            // again after each balance change.
            set
            {
                // The number is formatted by ToCommaSeparatedString before display; the node text
                // is overwritten each time.
                _starsAmount.TextRenderer.Text = value.ToCommaSeparatedString();
            }
        }

        public LantavexShowRecompletionConfirmPopup(ContainerNode node)
            : base(node)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Each lambda reads its event at click time, so handlers added later still receive
            // clicks, and a click with no subscribers is ignored.
            _closeBtn.Clicked += () => CloseClicked?.Invoke();
            _claimBtn.Clicked += () => ClaimClicked?.Invoke();
        }

        public void SetChestType(UiControl uiControl)
        {
        }

        public void ClaimBtn_Up()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_claimBtn.StateMachine, States.Up);
        }

        public void PotStates_Chest21()
        {
            // Each method sends one chest event to the potStates machine; the callers must map a
            // chest id to the matching method themselves.
            Evtero.Fsm.BaseStateExtension.SendEvent(_potStates.StateMachine, States.Chest21);
        }

        public void PotStates_Chest22()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_potStates.StateMachine, States.Chest22);
        }

        public void PotStates_Chest3()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_potStates.StateMachine, States.Chest3);
        }

        public void PotStates_Chest4()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_potStates.StateMachine, States.Chest4);
        }

        public void PotStates_Chest7()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_potStates.StateMachine, States.Chest7);
        }

        public void PotStates_Chest5()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_potStates.StateMachine, States.Chest5);
        }

        public void PotStates_Chest8()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_potStates.StateMachine, States.Chest8);
        }

        public void PotStates_Chest23()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_potStates.StateMachine, States.Chest23);
        }

        public void PotStates_Chest24()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_potStates.StateMachine, States.Chest24);
        }

        public void CloseBtn_Up()
        {
            // Sends the close button's up event without raising CloseClicked.
            Evtero.Fsm.BaseStateExtension.SendEvent(_closeBtn.StateMachine, States.Up);
        }

        protected override void InitializeComponents()
        {
            // All four nodes are looked up from the scene root, not under potStates.
            _claimBtn = _sceneObject.FindById<ButtonNode>("claimBtn");
            _potStates = _sceneObject.FindById<ControlNode>("potStates");
            _starsAmount = _sceneObject.FindById<BitmapTextNode>("starsAmount");
            _closeBtn = _sceneObject.FindById<ButtonNode>("closeBtn");
            base.InitializeComponents();
        }
    }
}
