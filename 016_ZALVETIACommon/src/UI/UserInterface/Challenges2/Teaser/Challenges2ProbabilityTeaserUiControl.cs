/*
 * Simpler pass mission teaser with no purchase button: it resolves a single "passStates" node and
 * exposes events for hide, intro, static and outro. Show plays the intro, and callers send the
 * other states through the PassStates methods.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2.Teaser
{
    [SceneResource("DailyQuests/QuestItem/passMission.object")]
    public class Challenges2ProbabilityTeaserUiControl : LayoutElementUiControl,
        IChallenges2TeaserUi
    {
        #region Fields & Properties

        protected ControlNode _passStates;

        #endregion

        #region Overrides

        public Challenges2ProbabilityTeaserUiControl(BoundsLayoutElementNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// Returns the control itself for the teaser interface, so it can be used wherever the
        /// version with a button is used.
        /// </summary>
        public LayoutElementUiControl UiControl => this;

        public void Show()
        {
            // Like the version with a button, Show only sends "intro".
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

        #endregion

        protected override void InitializeComponents()
        {
            // The methods above use the only node this control needs, so it must be found before
            // base initialization.
            _passStates = _sceneObject.FindById<ControlNode>("passStates");
            base.InitializeComponents();
        }
    }
}
