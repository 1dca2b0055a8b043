/*
 * Shows a progress popup whose squirrel and acorn counter animate according to how much chase
 * progress was gained. Init stores the gain, picks the singular or plural acorn state and writes
 * the number. OnInitialize wires the info button and fills the table that maps a gain to a
 * squirrel animation. When the popup opens, the squirrel plays the animation for the stored gain,
 * the dialog's show transition is awaited and the popup then closes itself. Init must run before
 * the popup opens, because the opened handler reads the stored gain.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase
{
    [SceneResource("AutumnChase/SquirrelPopup/sceneSquirrelPopUp.object")]
    public class AutumnChaseProgressPopup : PopupV3<bool>, IChaseProgressPopup
    {
        public static class States
        {
            public const string Default = "default";
            public const string Show = "show";
            public const string Nut1 = "nut1";
            public const string Nuts2 = "nuts2";
            public const string Nuts3 = "nuts3";
            public const string Nuts4 = "nuts4";
            public const string Up = "up";
            public const string Acorn = "acorn";
            public const string Acorns = "acorns";
        }

        /// <summary>
        /// Set by Init and read when the popup opens; it stays 0 if Init was never called, which
        /// selects the fallback squirrel animation.
        /// </summary>
        private int _progressGain;
        /// <summary>
        /// Maps gains 1 to 4 to the methods that send the matching squirrel animation event; it is
        /// filled in OnInitialize.
        /// </summary>
        private readonly IDictionary<int, Action> _squirrelStates = new Dictionary<int, Action>();

        protected ControlNode _squirrelDialog;
        protected ControlNode _squirrel;
        protected ButtonNode _infoButton;
        protected RenderStatesNode _coins_txt;
        protected ControlNode _coins;
        protected BitmapTextNode _coinsBalans;

        public AutumnChaseProgressPopup(ContainerNode root)
            : base(root)
        {
            // Subscribed in the constructor so the squirrel animation starts as soon as the popup
            // reports that it is open.
            OnOpened += OnPopupShowed;
        }

        public void Init(int progressGain)
        {
            _progressGain = progressGain;

            // Only exactly 1 uses the singular acorn state; any other value, including 0 or a
            // negative number, uses the plural one, e.g. 3 gives acorns.
            if (_progressGain == 1)
            {
                Coins_Acorn();
            }
            else
            {
                Coins_Acorns();
            }

            _coinsBalans.TextRenderer.Text = progressGain.ToString();
        }

        public void UpdateGain(int progressGain)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _infoButton.Clicked +=
                () =>
                {
                    ShowInfoClicked?.Invoke();
                };

            InitSquirrelStates();
        }

        public event Action ShowInfoClicked;

        private async void OnPopupShowed()
        {
            // TryGetValue leaves the action null for gains outside 1 to 4, so 0, 5 or 12 all fall
            // back to the four-nut animation.
            _squirrelStates.TryGetValue(_progressGain, out var squirrelState);
            (squirrelState ?? Squirrel_Nuts4)();

            // Close runs only after the dialog's show transition completes, so the whole animation
            // plays before the popup goes away.
            await _squirrelDialog.PostStateMachineEventAsync("show");
            Close();
        }

        private void InitSquirrelStates()
        {
            // Dictionary.Add throws on a duplicate key, so this must run only once per popup
            // instance.
            _squirrelStates.Add(1, Squirrel_Nut1);
            _squirrelStates.Add(2, Squirrel_Nuts2);
            _squirrelStates.Add(3, Squirrel_Nuts3);
            _squirrelStates.Add(4, Squirrel_Nuts4);
        }

        public void SquirrelDialog_Default()
        {
            _squirrelDialog.StateMachine.SendEvent("default");
        }

        public void SquirrelDialog_Show()
        {
            _squirrelDialog.StateMachine.SendEvent("show");
        }

        public void Squirrel_Default()
        {
            _squirrel.StateMachine.SendEvent("default");
        }

        public void Squirrel_Nut1()
        {
            _squirrel.StateMachine.SendEvent("nut1");
        }

        public void Squirrel_Nuts2()
        {
            _squirrel.StateMachine.SendEvent("nuts2");
        }

        public void Squirrel_Nuts3()
        {
            _squirrel.StateMachine.SendEvent("nuts3");
        }

        public void Squirrel_Nuts4()
        {
            _squirrel.StateMachine.SendEvent("nuts4");
        }

        public void InfoButton_Up()
        {
            _infoButton.StateMachine.SendEvent("up");
        }

        public void Coins_Acorn()
        {
            _coins.StateMachine.SendEvent("acorn");
        }

        public void Coins_Acorns()
        {
            _coins.StateMachine.SendEvent("acorns");
        }

        protected override void InitializeComponents()
        {
            // Each lookup searches inside a node found by an earlier line, so the order follows
            // the scene hierarchy, and a parent that is not found leaves every lookup beneath it
            // unable to run.
            _squirrelDialog = _sceneObject.FindById<ControlNode>("squirrelDialog");
            _squirrel = _squirrelDialog.FindById<ControlNode>("squirrel");
            _infoButton = _squirrelDialog.FindById<ButtonNode>("infoButton");
            _coins_txt = _squirrelDialog.FindById<RenderStatesNode>("coins_txt");
            _coins = _coins_txt.FindById<ControlNode>("coins");
            _coinsBalans = _coins.FindById<BitmapTextNode>("CoinsBalans");

            base.InitializeComponents();
        }
    }
    // class AutumnChaseProgressPopup
}
// namespace ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase
