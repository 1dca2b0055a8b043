/*
 * Drives one progressive panel of a slot and its tooltip. Subscribe finds the panel and wires
 * game-state, button, touch and event-aggregator hooks. Initialize sets up the panel from the
 * spin's progressive state entry whose id matches ProgressId, and builds the tooltip's timed
 * activation. Run hands a copy of that state to the panel's async update and holds the awaiter
 * open until the update ends. The tooltip opens when the game goes from init to idle or when the
 * button is clicked, and closes on a new request or on a touch released outside the button; free
 * spins lock the panel and keep the tooltip from opening.
 */
using Autofac;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.SkipEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot122.ReferenceObjects;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Input;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using System.Linq;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using Evtero.Actions;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Progressive
{
    internal class Slot122ProgressPanelComponent : EnvironmentComponent, IRunnerComponent, IListener<ProgressiveBonusFinished>, IListener<Triggered>
    {
        /// <summary>
        /// Id used to pick this panel's entry out of the progressive state lists; it is set through
        /// WithId, and every lookup by id uses First, so it throws if no entry matches.
        /// </summary>
        private int ProgressId;
        private readonly Slot122ProgressPanel _progressPanel;


        private ControlNode _tooltip;
        private ButtonNode _tooltipActivateBtn;
        /// <summary>
        /// Set only once the show animation's duration has elapsed, so requests and touches during
        /// the show animation do not close the tooltip.
        /// </summary>
        private bool _isTooltipActive;
        /// <summary>
        /// True between the start and stop of free spins; while it is set, the tooltip neither
        /// opens nor closes on touch.
        /// </summary>
        private bool _isPanelLocked;
        private ActionActivator _actionActivator;

        public Slot122ProgressPanelComponent(Slot122ProgressPanel progressPanel)
        {
            _progressPanel = progressPanel;
        }

        public override void Subscribe()
        {
            // The panel found before the game starts: a free spins' recovery told as it starts locks it before Initialize.
            _progressPanel.FindPanel(MachineEnvironment);
            GameStateMachine.MakeRequest.Entering += OnMakeRequest;
            GameStateMachine.InitToIdle.Triggered += OnInitToIdle;

			_tooltipActivateBtn = MachineEnvironment.GameScene.FindById<ButtonNode>("progr_tooltip_btn");
			_tooltipActivateBtn.Clicked += TooltipActivateBtn_Clicked;
			Game.Platform.TouchPanel.Up += TouchPanel_Up;

			MachineEnvironment.EventAggregator.AddListener(this);
        }

        /// <summary>
        /// Closes the tooltip when a touch is released outside the button's touchable area; a
        /// release inside the area leaves it open.
        /// </summary>
        private void TouchPanel_Up(Touch touch, Touch touch1)
        {
            if (!_isTooltipActive || _isPanelLocked)
            {
                return;
            }

            // The area's Left and Top are offsets from the button's world position, and the bounds
            // are strict, so a touch exactly on an edge counts as outside. Example: position X
            // 100, Left -20 and Width 40 accept X strictly between 80 and 120.
            var tranform = _tooltipActivateBtn.TransformModel.WorldTransform.Position;
            var area = _tooltipActivateBtn.TouchableArea;
            var inX = tranform.X + area.Left < touch1.Location.X && tranform.X + area.Width + area.Left > touch1.Location.X;
            var inY = tranform.Y + area.Top < touch1.Location.Y && tranform.Y + area.Height + area.Top > touch1.Location.Y;

            if (!inX || !inY)
            {
                _actionActivator?.End();
                OnMakeRequest();
            }
        }

        public override void Initialize()
        {
            // Must follow Subscribe, which found the panel; ProgressiveState reads the current
            // SpinResult, so a missing id throws here.
            _progressPanel.Initialize(ProgressiveState, MachineEnvironment);

			_tooltip = MachineEnvironment.GameScene.FindById<ControlNode>("tooltip");
			_actionActivator = new ActionActivator(Game.FramePulse);
			// The wait equals the duration of the tooltip's "show" enter action, so the active
			// flag flips as that animation finishes.
			var duration = _tooltip.StateMachine.FindStateById("show").EnterAction.DurationInMilliseconds;

			var sequence = new SequenceInterval(new EmptyIntervalAction(duration), 
                new FuncIntervalAction(() => _isTooltipActive = true));

			_actionActivator.Action = sequence;
		}

        public override void ProcessEnvironment()
        {
            // The start and stop of free spins lock and unlock the panel; Unsubscribe detaches
            // these handlers only while SlotState is present.
            MachineEnvironment.SlotState.StartFreeSpins += PanelLock;
            MachineEnvironment.SlotState.StopFreeSpins += UnlockPanel;
        }

        /// <summary>
        /// Fluent setter, chained at construction so that the id is set before any lookup uses it.
        /// </summary>
        public Slot122ProgressPanelComponent WithId(int id)
        {
            ProgressId = id;
            return this;
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            Game.Platform.TouchPanel.Up -= TouchPanel_Up;

            if (_tooltipActivateBtn != null)
            {
                _tooltipActivateBtn.Clicked -= TooltipActivateBtn_Clicked;
            }

			if (MachineEnvironment.SlotState != null)
            {
                MachineEnvironment.SlotState.StartFreeSpins -= PanelLock;
				MachineEnvironment.SlotState.StopFreeSpins -= UnlockPanel;
			}

            if (GameStateMachine != null)
            {
				GameStateMachine.MakeRequest.Entering -= OnMakeRequest;
				GameStateMachine.InitToIdle.Triggered -= OnInitToIdle;
			}
        }

        /// <summary>
        /// The method is async void, so completion is reported only through the awaiter: AddRef
        /// holds it until Release runs after the update ends or is cancelled; any other exception
        /// propagates before Release is reached.
        /// </summary>
        public async void Run(Awaiter<bool> awaiter)
        {
            awaiter.AddRef();

            // The panel gets a fresh object with only the three progress fields copied, not the
            // entry held by SpinResult.
            var progressiveState = new ProgressiveState
            {
                currentProgress = ProgressiveState.currentProgress,
                coinsPrizePool = ProgressiveState.coinsPrizePool,
                progressiveSize = ProgressiveState.progressiveSize
            };

            try
            {
                // A cancelled update is swallowed so that Release still runs.
                await _progressPanel.UpdateProgressAsync(SpinResult, progressiveState);
            }
            catch (OperationCanceledException)
            {
                
            }

            awaiter.Release();
        }
        public void Handle(ProgressiveBonusFinished message)
        {
            var data = message.StartGame.SpinResponse;
            // Reads the state from the bonus-start response carried by the message, not from the
            // current SpinResult.
            var state = data.ProgressiveStates.Cast<ProgressiveState>().First(x => x.id == ProgressId);

            _progressPanel.Reset(state.progressiveSize);
            // The view is initialized again after Reset from the new state's values, which sets
            // the bars and coin texts anew.
            _progressPanel.View.InitProgress(state.currentProgress, state.progressiveSize, state.coinsPrizePool);
        }

        public void Handle(Triggered message)
        {
            // A skip trigger cuts the panel's running animation short.
            _progressPanel.SkipAnimation();
        }

        private void OnMakeRequest()
        {
            // Hides only a fully shown tooltip; one still in its show animation stays, and the
            // activator still sets the flag later.
            if (_isTooltipActive)
            {
                _isTooltipActive = false;
                _tooltip.PostStateMachineEvent("default");
            }
        }
        protected virtual void OnInitToIdle(Event @event)
        {
            // Does nothing while the tooltip is active or the panel is locked; otherwise it starts
            // the activator, which sets the flag after the show duration, and posts "show".
            if (!_isTooltipActive && !_isPanelLocked)
            {
                _actionActivator.Start();
                _tooltip.PostStateMachineEvent("show");
            }
        }
        private void TooltipActivateBtn_Clicked()
        {
            // The button reuses the idle handler with a null event, which that handler never
            // reads.
            OnInitToIdle(null);
        }
        private void UnlockPanel(SpinResponse spinResponse)
        {
            _isPanelLocked = false;
            _progressPanel.SetLock(_isPanelLocked);
        }
        private void PanelLock(SpinResponse spinResponse)
        {
            _isPanelLocked = true;
            _progressPanel.SetLock(_isPanelLocked);
        }

        /// <summary>
        /// Each read searches the current SpinResult's list; it is virtual, so a subclass may
        /// override where the state comes from.
        /// </summary>
        protected virtual ProgressiveState ProgressiveState => SpinResult.progressiveStates.First(x => x.id == ProgressId);
    }
}
