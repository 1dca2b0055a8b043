/*
 * Controls a progress bar built from its own scene object and exposed through IMilestoneBarUi.
 * InitializeComponents finds the content state node, the bar, its fill state node and the
 * checkpoint layouts by id. The bar's value can be set at once or animated from its current value
 * over AnimationDuration, and the content and fill nodes change look through events sent to their
 * state machines, either awaited or fire-and-forget.
 */
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Evtero.Fsm;
using Evtero.Ext;
using Slots.Common.Screen;
using Size = Evtero.Size;
using Slots.Common.Scene.Resources;
using System.Threading;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2
{
    [SceneResource("DailyQuests/BattlePassPopups/progressBar.object", AsyncStates.None)]
    public class Challenges2ExtendedProgressBarUiControl : UiControl, IMilestoneBarUi
    {
        /// <summary>
        /// The duration passed to the progress-bar animation action on every animated change.
        /// </summary>
        private const int AnimationDuration = 400;
        
        protected ControlNode _progressContentStates;
        protected ProgressBarNode _progressBar;
        protected LinearLayoutGroupNode _checkPointContainer;
        protected ControlNode _progressFillStates;
        /// <summary>
        /// The checkpoint holder is nested inside _checkPointContainer and exposed through
        /// CheckPointHolder.
        /// </summary>
        protected LinearLayoutGroupNode _checkPointHolder;

        public LinearLayoutGroupNode CheckPointHolder => _checkPointHolder;

        public Challenges2ExtendedProgressBarUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        #region States

        public static class States
        {
            public const string Empty = "empty";
            public const string Intro = "intro";
            public const string Static = "static";
            public const string ProStatic = "proStatic";
            public const string ProIntro = "proIntro";
        }

        public Task PlayIntroAnimationAsync(CancellationToken token)
        {
            // Sends the same Intro event as ProgressContentStates_Intro, but returns a task the
            // caller can await or cancel.
            return _progressContentStates.PostStateMachineEventAsync(States.Intro, token);
        }

        public void SetProgressWithoutAnimation(float value)
        {
            _progressBar.Numeric.Value = value;
        }

        public Task SetProgressAnimated(float value, CancellationToken token)
        {
            // The animation starts from the bar's value at the moment of the call, so moving from
            // 0.3 to 0.7 animates only that span.
            var action = _progressBar.GetAnimateProgressBarValueAction(_progressBar.Numeric.Value, value, AnimationDuration);
            return _progressBar.StartActionAsync(action, token);
        }

        public void ShowProgressWithoutAnimation(float value)
        {
            // The value is written first, and then the fill is switched to its proStatic look.
            SetProgressWithoutAnimation(value);
            ProgressFillStates_ProStatic();
        }

        public void ProgressContentStates_Empty()
        {
            _progressContentStates.StateMachine.SendEvent(States.Empty);
        }

        public void ProgressContentStates_Intro()
        {
            _progressContentStates.StateMachine.SendEvent(States.Intro);
        }

        public void ProgressContentStates_Static()
        {
            _progressContentStates.StateMachine.SendEvent(States.Static);
        }

        public void ProgressFillStates_ProStatic()
        {
            _progressFillStates.StateMachine.SendEvent(States.ProStatic);
        }

        public void ProgressFillStates_ProIntro()
        {
            _progressFillStates.StateMachine.SendEvent(States.ProIntro);
        }
        
        #endregion

        protected override void InitializeComponents()
        {
            // The content state node is found first because the bar and the checkpoint container
            // are both searched for beneath it.
            _progressContentStates = _sceneObject.FindById<ControlNode>("progressContentStates");
            _progressBar = _progressContentStates.FindById<ProgressBarNode>("progressBar");
            _checkPointContainer = _progressContentStates.FindById<LinearLayoutGroupNode>("CheckPointContainer");
            _progressFillStates = _progressBar.FindById<ControlNode>("progressFillStates");
            _checkPointHolder = _checkPointContainer.FindById<LinearLayoutGroupNode>("CheckPointHolder");
            base.InitializeComponents();
        }
    }
}
