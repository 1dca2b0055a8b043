/*
 * Drives the bet-index pet indicator widget by sending named events to several state-machine nodes
 * in the loaded scene object, and by setting or animating a progress bar and text nodes.
 * InitializeComponents assigns every node field, some found inside others, so it must run before
 * any other member is used. The Set...State methods each post one combination of events to the
 * candy, progress-bar and bet-info machines. The async methods animate the bar or post an event
 * and return a task that callers await with a cancellation token. The single-event methods send
 * one event straight to one machine.
 */
using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Fsm;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.UserInterface.BetIndex.Pet
{
    /// <summary>
    /// Ties the class to the widget.object scene resource, whose node ids must match the ids looked
    /// up in InitializeComponents.
    /// </summary>
    [SceneResource("BetIndex/Pet/widget.object")]
    public class BetIndexPetIndicationUiControl : LayoutElementUiControl, IBetIndexIndicatorUiControl
    {
        /// <summary>
        /// Shared by SetProgressBarValueAsync and CompleteProgressBarAsync, so both bar animations
        /// run for the same length.
        /// </summary>
        private const int ProgressDuration = 400;

        /// <summary>
        /// Event names sent to the scene state machines by name; each value must match an event
        /// defined in the scene resource, so changing a string changes which transition fires.
        /// </summary>
        public static class States
        {
            public const string Up = "up";
            public const string Eligible = "eligible";
            public const string NotEligible = "not_eligible";
            public const string Boosted = "boosted";
            public const string NoRewards = "noRewards";
            public const string MaxedAndBoosted = "maxedAndBoosted";
            public const string Promo = "promo";
            public const string MaxedAndPromo = "maxedAndPromo";
            public const string Maxed = "maxed";
			public const string Maintenace = "maintenace";
            public const string NoStroke = "noStroke";
            public const string WithStroke = "withStroke";
            public const string RedStroke = "redStroke";
            public const string Default = "default";
            public const string NoText = "noText";
            public const string Eligibility = "eligibility";
            public const string Faster = "faster";
            public const string EligibilityToFaster = "eligibilityToFaster";
            public const string FasterToEligibility = "fasterToEligibility";
            public const string FasterToBoosted = "fasterToBoosted";
            public const string Landscape = "landscape";
            public const string Portrait = "portrait";
            public const string Empty = "empty";
            public const string Play = "play";
        }

        /// <summary>
        /// Adds and removes handlers directly on the info button's Clicked event, so a handler
        /// attached here can also be detached through InfoButton.Clicked.
        /// </summary>
        public event Action IndicatorClicked
        {
            add => _infoButton.Clicked += value;
            remove => _infoButton.Clicked -= value;
        }

        public ButtonNode InfoButton => _infoButton;

        /// <summary>
        /// Returns the PositionA container, which stays null until InitializeComponents has run.
        /// </summary>
        public Evtero.Scene.V3.AbstractNode TreatsAnimationStart => _positionA;

        /// <summary>
        /// Node references filled by InitializeComponents; they are null until then and protected
        /// so subclasses reach the same nodes.
        /// </summary>
        protected ButtonNode _infoButton;
        protected ControlNode _pbarStates;
        protected ControlNode _candyStates;
        protected ControlNode _betInfoStates;
        protected ControlNode _tooltipStates;
        protected ContainerNode _positionA;
        protected ControlNode _betIndexTreatsFX;
        protected ProgressBarNode _progressBar;
        protected ControlNode _candyStrokeStates;
        protected ControlNode _candyTextStates;
        protected BitmapTextNode _promoValue;
        protected BitmapTextNode _candyBetValue;
        protected ContainerNode _tooltipHolder;
        protected ControlNode _bg_progress;
        protected BitmapTextNode _candyAmmountTxt;
        protected BitmapTextNode _candyAmmountBoldTxt;

        public BetIndexPetIndicationUiControl(BoundsLayoutElementNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// Switches the tooltip machine to the portrait or landscape event before returning the
        /// holder, so the caller receives a container whose layout state is already set.
        /// </summary>
        public ContainerNode GetTooltipHolder(bool isPortraitMode)
        {
            if (isPortraitMode)
            {
                TooltipStates_Portrait();
            }
            else
            {
                TooltipStates_Landscape();
            }

            return _tooltipHolder;
        }

        public void SetTreatsAmount(long treatsAmount)
        {
            // long.ToString() applies no digit grouping, so 12500 is shown as "12500".
            _candyAmmountTxt.ChangeText(treatsAmount.ToString());
        }

        public void SetProgressBarValue(float progressValue)
        {
            // Sets the value at once with no animation; how values outside the range are handled
            // is left to the bar's Numeric model.
            _progressBar.Numeric.Value = progressValue;
        }

        public Task SetProgressBarValueAsync(float fromValue, float toValue, CancellationToken token)
        {
            // Animates from fromValue to toValue over ProgressDuration; the task is started
            // through StartActionAsync together with token.
            return _progressBar.StartActionAsync(_progressBar.GetAnimateProgressBarValueAction(fromValue, toValue, ProgressDuration), token);
        }

        public Task CompleteProgressBarAsync(CancellationToken token)
        {
            // Always animates the full range from Numeric.Min to Numeric.Max whatever the current
            // value is, so a bar already at 0.7 of its range restarts from Min before filling.
            return _progressBar.StartActionAsync(_progressBar.GetAnimateProgressBarValueAction(_progressBar.Numeric.Min, _progressBar.Numeric.Max, ProgressDuration), token);
        }

        public Task StartTreatsReceivedAnimationAsync(CancellationToken token)
        {
            // Posts RedStroke to the candy stroke machine, which is nested in the candy machine,
            // and returns a task for the caller to await.
            return _candyStrokeStates.PostStateMachineEventAsync(States.RedStroke, token);
        }

        public void SetMaintenanceMode()
        {
            // Unlike SetNoRewardsState, maintenance mode also resets the bar value to 0; neither
            // method changes the candy text machine.
            _candyStates.PostStateMachineEvent(States.Maintenace);
            _pbarStates.PostStateMachineEvent(States.NotEligible);
            _betInfoStates.PostStateMachineEvent(States.Default);
            _progressBar.Numeric.Value = 0f;
        }

        public void SetNoRewardsState()
        {
            _candyStates.PostStateMachineEvent(States.NoRewards);
            _pbarStates.PostStateMachineEvent(States.NotEligible);
            _betInfoStates.PostStateMachineEvent(States.Default);
        }

        /// <summary>
        /// The index is written into CandyBetValue as plain digits while bet info shows the
        /// eligibility state.
        /// </summary>
        public void SetNotEligibleState(int index)
        {
            _candyStates.PostStateMachineEvent(States.NotEligible);
            _pbarStates.PostStateMachineEvent(States.NotEligible);
            _betInfoStates.PostStateMachineEvent(States.Eligibility);
            _candyBetValue.ChangeText(index.ToString());
        }

        public void SetDefaultState(bool isMaxedOut)
        {
            // isMaxedOut affects only the candy machine, choosing Maxed over Eligible; the
            // progress bar gets Eligible either way. Candy text is reset to Default here, which
            // the not-eligible, no-rewards and maintenance setters do not do.
            _candyStates.PostStateMachineEvent(isMaxedOut ? States.Maxed : States.Eligible);
            _pbarStates.PostStateMachineEvent(States.Eligible);
            _betInfoStates.PostStateMachineEvent(States.Default);
            _candyTextStates.PostStateMachineEvent(States.Default);
        }

        public void SetEligibleFasterState(int index, bool isMaxedOut)
        {
            // Same events as SetDefaultState except that bet info shows Faster and the index text
            // is refreshed after the events are posted.
            _candyStates.PostStateMachineEvent(isMaxedOut ? States.Maxed : States.Eligible);
            _pbarStates.PostStateMachineEvent(States.Eligible);
            _betInfoStates.PostStateMachineEvent(States.Faster);
            _candyTextStates.PostStateMachineEvent(States.Default);
            _candyBetValue.ChangeText(index.ToString());
        }

        public void SetBoostedState(bool isMaxedOut)
        {
            // isMaxedOut picks MaxedAndBoosted over Boosted on the candy machine; the bar and bet
            // info get Boosted in both cases.
            _candyStates.PostStateMachineEvent(isMaxedOut ? States.MaxedAndBoosted : States.Boosted);
            _pbarStates.PostStateMachineEvent(States.Boosted);
            _betInfoStates.PostStateMachineEvent(States.Boosted);
            _candyTextStates.PostStateMachineEvent(States.Default);
        }

        public Task PlayEligibleFasterAnimationAsync(int index, CancellationToken token)
        {
            // The text is changed before the transition is posted, so the index is already updated
            // while the eligibility-to-faster transition plays.
            _candyBetValue.ChangeText(index.ToString());
            return _betInfoStates.PostStateMachineEventSafeAsync(States.EligibilityToFaster, token);
        }

        public Task PlayBoostedAnimationAsync(CancellationToken token)
        {
            // Posts only the bet-info transition; the candy and progress-bar machines are switched
            // separately through SetBoostedState.
            return _betInfoStates.PostStateMachineEventSafeAsync(States.FasterToBoosted, token);
        }

        /// <summary>
        /// The cast to AbstractButtonNode is used to reach its StateMachine; the event is sent
        /// directly instead of through the PostStateMachineEvent helpers.
        /// </summary>
        public void InfoButton_Up()
        {
            ((AbstractButtonNode)_infoButton).StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// From here on each method sends one event straight to one node's StateMachine, without
        /// the PostStateMachineEvent helpers used by the Set...State methods.
        /// </summary>
        public void PbarStates_Eligible()
        {
            _pbarStates.StateMachine.SendEvent(States.Eligible);
        }

        public void PbarStates_NotEligible()
        {
            _pbarStates.StateMachine.SendEvent(States.NotEligible);
        }

        public void PbarStates_Boosted()
        {
            _pbarStates.StateMachine.SendEvent(States.Boosted);
        }

        /// <summary>
        /// _bg_progress sits inside the progress bar node, and its state machine receives events
        /// separately from _pbarStates.
        /// </summary>
        public void BgProgress_Eligible()
        {
            _bg_progress.StateMachine.SendEvent(States.Eligible);
        }

        public void BgProgress_NotEligible()
        {
            _bg_progress.StateMachine.SendEvent(States.NotEligible);
        }

        public void BgProgress_Boosted()
        {
            _bg_progress.StateMachine.SendEvent(States.Boosted);
        }

        public void CandyStates_Eligible()
        {
            _candyStates.StateMachine.SendEvent(States.Eligible);
        }

        public void CandyStates_NotEligible()
        {
            _candyStates.StateMachine.SendEvent(States.NotEligible);
        }

        public void CandyStates_NoRewards()
        {
            _candyStates.StateMachine.SendEvent(States.NoRewards);
        }

        public void CandyStates_Boosted()
        {
            _candyStates.StateMachine.SendEvent(States.Boosted);
        }

        public void CandyStates_MaxedAndBoosted()
        {
            _candyStates.StateMachine.SendEvent(States.MaxedAndBoosted);
        }

        public void CandyStates_Promo()
        {
            _candyStates.StateMachine.SendEvent(States.Promo);
        }

        public void CandyStates_MaxedAndPromo()
        {
            _candyStates.StateMachine.SendEvent(States.MaxedAndPromo);
        }

        public void CandyStates_Maxed()
        {
            _candyStates.StateMachine.SendEvent(States.Maxed);
        }
		
		/// <summary>
		/// Sends the same candy event that SetMaintenanceMode posts but leaves the bar, its value
		/// and bet info unchanged.
		/// </summary>
		public void CandyStates_Maintenace()
        {
            _candyStates.StateMachine.SendEvent(States.Maintenace);
        }

        public void CandyStrokeStates_NoStroke()
        {
            _candyStrokeStates.StateMachine.SendEvent(States.NoStroke);
        }

        public void CandyStrokeStates_WithStroke()
        {
            _candyStrokeStates.StateMachine.SendEvent(States.WithStroke);
        }

        public void CandyStrokeStates_RedStroke()
        {
            _candyStrokeStates.StateMachine.SendEvent(States.RedStroke);
        }

        public void CandyTextStates_Default()
        {
            _candyTextStates.StateMachine.SendEvent(States.Default);
        }

        public void CandyTextStates_Promo()
        {
            _candyTextStates.StateMachine.SendEvent(States.Promo);
        }

        public void CandyTextStates_NoText()
        {
            _candyTextStates.StateMachine.SendEvent(States.NoText);
        }

        public void BetInfoStates_Default()
        {
            _betInfoStates.StateMachine.SendEvent(States.Default);
        }

        public void BetInfoStates_Eligibility()
        {
            _betInfoStates.StateMachine.SendEvent(States.Eligibility);
        }

        public void BetInfoStates_Faster()
        {
            _betInfoStates.StateMachine.SendEvent(States.Faster);
        }

        public void BetInfoStates_EligibilityToFaster()
        {
            _betInfoStates.StateMachine.SendEvent(States.EligibilityToFaster);
        }

        public void BetInfoStates_FasterToEligibility()
        {
            _betInfoStates.StateMachine.SendEvent(States.FasterToEligibility);
        }

        public void BetInfoStates_FasterToBoosted()
        {
            _betInfoStates.StateMachine.SendEvent(States.FasterToBoosted);
        }

        public void BetInfoStates_Boosted()
        {
            _betInfoStates.StateMachine.SendEvent(States.Boosted);
        }

        /// <summary>
        /// GetTooltipHolder calls this when isPortraitMode is false.
        /// </summary>
        public void TooltipStates_Landscape()
        {
            _tooltipStates.StateMachine.SendEvent(States.Landscape);
        }

        public void TooltipStates_Portrait()
        {
            _tooltipStates.StateMachine.SendEvent(States.Portrait);
        }

        public void BetIndexTreatsFX_Empty()
        {
            _betIndexTreatsFX.StateMachine.SendEvent(States.Empty);
        }

        public void BetIndexTreatsFX_Play()
        {
            _betIndexTreatsFX.StateMachine.SendEvent(States.Play);
        }

        /// <summary>
        /// Lookups run in dependency order: _pbarStates, _candyStates, _betInfoStates and
        /// _tooltipStates are found first, and later searches start from them (and from
        /// _progressBar and _candyTextStates) instead of from the whole scene object.
        /// </summary>
        protected override void InitializeComponents()
        {
            _infoButton = _sceneObject.FindById<ButtonNode>("infoButton");
            _pbarStates = _sceneObject.FindById<ControlNode>("pbarStates");
            _candyStates = _sceneObject.FindById<ControlNode>("candyStates");
            _betInfoStates = _sceneObject.FindById<ControlNode>("betInfoStates");
            _tooltipStates = _sceneObject.FindById<ControlNode>("tooltipStates");
            _positionA = _sceneObject.FindById<ContainerNode>("PositionA");
            _betIndexTreatsFX = _sceneObject.FindById<ControlNode>("betIndexTreatsFX");
            _progressBar = _pbarStates.FindById<ProgressBarNode>("progressBar");
            _candyStrokeStates = _candyStates.FindById<ControlNode>("candyStrokeStates");
            _candyTextStates = _candyStates.FindById<ControlNode>("candyTextStates");
            _promoValue = _candyStates.FindById<BitmapTextNode>("promoValue");
            _candyBetValue = _betInfoStates.FindById<BitmapTextNode>("CandyBetValue");
            _tooltipHolder = _tooltipStates.FindById<ContainerNode>("tooltipHolder");
            // Searched inside _progressBar, which is itself found inside _pbarStates, so both
            // earlier lookups must succeed first.
            _bg_progress = _progressBar.FindById<ControlNode>("bg_progress");
            _candyAmmountTxt = _candyTextStates.FindById<BitmapTextNode>("candyAmmountTxt");
            _candyAmmountBoldTxt = _candyTextStates.FindById<BitmapTextNode>("candyAmmountBoldTxt");
            // All fields are assigned before the base call, so work the base initialization
            // triggers finds them set.
            base.InitializeComponents();
        }
    }
}
