/*
 * Shows a pass mission teaser with a purchase button that stays hidden until a price is shown.
 * OnInitialize hides the button and forwards its clicks to the PurchaseClick event. RenderPrice
 * writes the price text and reveals the button. SetActivateButtonActive and SetUpgradeButtonActive
 * choose which look the button takes. Show plays the intro state, while the hide, static and outro
 * states are left for callers to send.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2.Teaser
{
    [SceneResource("DailyQuests/QuestItem/bigPassMission.object")]
    public class Challenges2ProbabilityPrimeTeaserUiControl: LayoutElementUiControl,
        IChallenges2TeaserUi
    {
        #region Fields & Properties

        protected ControlNode _passStates;
        protected ButtonNode _upgradeBtn;
        protected BitmapTextNode _buttonText;

        /// <summary>
        /// Raised on each click of the upgrade button; the null-conditional invoke means a click
        /// with no subscribers does nothing.
        /// </summary>
        public event Action PurchaseClick;
        #endregion

        #region Overrides

        public Challenges2ProbabilityPrimeTeaserUiControl(BoundsLayoutElementNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// "Activate" maps to the subscription upgrade event, "up_subscriptionUpgrade", not to an
        /// event of its own.
        /// </summary>
        public void SetActivateButtonActive()
        {
            UpgradeBtn_UpSubscriptionUpgrade();
        }

        public void SetUpgradeButtonActive()
        {
            UpgradeBtn_UpUpgrade();
        }
        /// <summary>
        /// Exposes this control through the teaser interface so callers can place it in a layout.
        /// </summary>
        public LayoutElementUiControl UiControl => this;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // The click handler reads PurchaseClick when it fires, so subscribers added later
            // still receive clicks.
            _upgradeBtn.Clicked += () => PurchaseClick?.Invoke();
            // The button starts hidden, which keeps it from being clicked before RenderPrice has
            // filled in a price.
            _upgradeBtn.Hidden = true;
        }

        public void RenderPrice(string price)
        {
            // Whatever string is passed is shown as is, and the button is revealed in every case,
            // with no check on the value.
            _buttonText.TextRenderer.Text = price;
            _upgradeBtn.Hidden = false;
        }

        public void Show()
        {
            // Show only starts the intro, and moving on to static or outro is up to the caller.
            PassStates_Intro(); 
        }

        #endregion

        #region States

        public static class States
        {
            public const string Hide = "hide";
            public const string Intro = "intro";
            public const string Static = "static";
            public const string Outro = "outro";
            public const string UpUpgrade = "up_upgrade";
            public const string DisUpgrade = "dis_upgrade";
            public const string UpSubscriptionUpgrade = "up_subscriptionUpgrade";
        }

        public void PassStates_Hide()
        {
            _passStates.StateMachine.SendEvent("hide");
        }

        public void PassStates_Intro()
        {
            _passStates.StateMachine.SendEvent("intro");
        }

        public void PassStates_Static()
        {
            _passStates.StateMachine.SendEvent("static");
        }

        public void PassStates_Outro()
        {
            _passStates.StateMachine.SendEvent("outro");
        }

        public void UpgradeBtn_UpUpgrade()
        {
            _upgradeBtn.StateMachine.SendEvent("up_upgrade");
        }

        public void UpgradeBtn_DisUpgrade()
        {
            _upgradeBtn.StateMachine.SendEvent("dis_upgrade");
        }

        public void UpgradeBtn_UpSubscriptionUpgrade()
        {
            _upgradeBtn.StateMachine.SendEvent("up_subscriptionUpgrade");
        }

        #endregion

        protected override void InitializeComponents()
        {
            // The lookups form a chain from passStates to the upgrade button to its text, so each
            // one depends on the one before it.
            _passStates = _sceneObject.FindById<ControlNode>("passStates");
            _upgradeBtn = _passStates.FindById<ButtonNode>("upgradeBtn");
            _buttonText = _upgradeBtn.FindById<BitmapTextNode>("buttonText");
            base.InitializeComponents();
        }
    }
}
