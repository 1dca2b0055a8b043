/*
 * Shows the progressive map popup: lines of five parts each, where completed parts switch to a
 * finished state and the newest part can play a fly-in animation. PostConstruction finds the fly
 * target and the three timer texts, then starts a countdown that is updated on every frame pulse
 * until the popup is disposed. Init marks the finished parts, then builds the animation sequence
 * from separately loaded scenes and runs it on its own action activator. When the sequence ends,
 * Init restores the back button and completes the popup's show task.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.PopupsComponents.InfoPopup.V2;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot152;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Compatibility;
using MoveToObject = Evtero.Ext.MoveToObject;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using Slots.Common.Utils;
using Slots.Common.Utils.AnimatePropertyActions;

namespace ZALVETIA.Machines.Slot.Slot.Slot164.DominoFeature
{
    public class ProgressiveMapPopup : InfoPopup
    {
        private const string PathPartCompletedStateId = "deactive";
        private const string PartIdPattern = "line_{0}_part_{1}";
        private const string AnimScenePathPattern = "slot/popups/progressive_map/anims/line_{0}_part_{1}.object";
        private const string AnimWrapperScenePath = "slot/popups/progressive_map/anims/scene.object";
        private const string PartHolderIdPattern = "line_{0}_part_{1}_placeholder";
        private const string HideStateId = "hide";
        private const string ShowStateId = "show";
        private const string FinishAnimSoundIdPattern = "sound_line_{0}";
        private const string DominoAnimSoundId = "sound_end_single_gong";
        private const string ZoomInAnimSoundId = "sound_zoom_in";

        /// <summary>
        /// Parts per line; a part index of 4 is a line's final part, which selects the line-finish
        /// sound.
        /// </summary>
        private const int PartsCount = 5;
        private const int PathsCount = 4;
        /// <summary>
        /// Used as the fly-in move's DurationInMilliseconds and as the scale action's duration.
        /// </summary>
        private const int ScaleTime = 500;
        private const int AnimWaitingTime = 500;
        private const int StartAnimFlowDelay = 1500;
        private const int MaxFade = 200;
        private const int FaidingDuration = 500;

        /// <summary>
        /// Built on the game frame pulse and used only to run the part animation sequence.
        /// </summary>
        private readonly ActionActivator _actionActivator;
        private readonly MachineEnvironment _machineEnvironment;
        private SceneObject _flyingTarget;
        private readonly Vector2D StartScale = new Vector2D(0.33f, 0.33f);
        private readonly Vector2D EndScale = Vector2D.One;
        private readonly IResourceFactory _resourceFactory;

        private BitmapTextSceneObject _timerHourts;
        private BitmapTextSceneObject _timerMinutes;
        private BitmapTextSceneObject _timerSeconds;
        private Slot152ProgressFeatureTimer _featureTimer;
        private Countdown _featureCountdown;

        public ProgressiveMapPopup(MachineEnvironment machineEnvironment, string scenePath) : base(
            machineEnvironment, scenePath,
            machineEnvironment.SlotParams.SceneVersion)
        {
            _machineEnvironment = machineEnvironment;
            _resourceFactory = _machineEnvironment.ResourceFactory;
            _actionActivator = new ActionActivator(_machineEnvironment.Game.FramePulse, null);
        }

        public override void PostConstruction()
        {
            base.PostConstruction();
            _flyingTarget = SceneObject.FindById<SceneObject>("win_popup_placeholder");
            _timerHourts = SceneObject.FindById<BitmapTextSceneObject>("txt_0");
            _timerMinutes = SceneObject.FindById<BitmapTextSceneObject>("txt_1");
            _timerSeconds = SceneObject.FindById<BitmapTextSceneObject>("txt_2");
            InitTimer();
        }

        public void Init(int lineId, int partId, bool needAnimNextPart = false)
        {
            var partCount = partId;
            for (var i = 0; i <= lineId; i++)
            {
                partCount = i + 1 > lineId
                    ? needAnimNextPart ? partId - 1 : partId
                    : PartsCount;

                for (var n = 0; n < partCount; n++)
                {
                    var partTarget = SceneObject.FindById<SceneObject>(string.Format(PartIdPattern, i, n));

                    if (partTarget != null)
                        partTarget.PostStateMachineEvent(PathPartCompletedStateId);
                }
            }

            if (!needAnimNextPart)
                return;

            if (partCount == -1)
            {
                partCount = PartsCount - 1;
                lineId--;
            }

            // The back button stays hidden until the sequence raises Done; it is then shown again
            // and the show task gets true, and the fire-once subscription removes itself.
            _backButton.Hidden = true;
            var animAction = GetAnimAction(lineId, partCount);
            _actionActivator.Action = animAction;
            EventUtils.SubscribeFireOnceEvent(a => animAction.Done += a, a => animAction.Done -= a,
                () =>
                {
                    _backButton.Hidden = false;
                    ShowCompletionSource.TrySetResult(true);
                });
            _actionActivator.Start();
        }

        private AbstractIntervalAction GetAnimAction(int pathId, int partId)
        {
            var actions = new List<AbstractIntervalAction>();
            var animWrapper = LoadWrapperScene();
            var anim = LoadAnimScene(pathId, partId);

            // If either scene fails to load, an empty zero-length action is returned instead of
            // the fly-in.
            if (animWrapper == null || anim == null)
                return new EmptyIntervalAction(0);

            var holder = animWrapper.FindById<SceneObject>("holder");
            holder.AddChild(anim);
            animWrapper.TransformModel.Scale = StartScale;
            var fader = new FaderSceneObject(anim.Game);
            animWrapper.AddChild(fader);

            var startHolder = SceneObject.FindById<SceneObject>(string.Format(PartHolderIdPattern, pathId, partId));

            // The wrapper is parented to the fly target first, then offset by the placeholder's
            // world position minus the target's, which puts it at the part's location relative to
            // the target.
            _flyingTarget.AddChild(animWrapper);
            var startModelWorldPosition = startHolder.CalculateTransformModel().WorldTransform.Position;
            var endModelWorldPosition = _flyingTarget.CalculateTransformModel().WorldTransform.Position;
            animWrapper.TransformModel.Position = startModelWorldPosition - endModelWorldPosition;

            var pathItem = SceneObject.FindById<SceneObject>(string.Format(PartIdPattern, pathId, partId));
            // Hides the static map part while its animated copy flies.
            actions.Add(new FuncIntervalAction(() => pathItem.Hidden = true));

            // The sequence waits 1500, fades the fader in to 200 over 500 and plays the zoom
            // sound. It then moves, scales from 0.33 to 1 and shows in parallel, waits, plays the
            // part sound, runs the anim state to its end and waits again.
            actions.Add(new EmptyIntervalAction(StartAnimFlowDelay));
            actions.Add(fader.WithMaxFade(MaxFade).WithDuration(FaidingDuration).GetShowFadeAnimation());
            actions.Add(GetZoomInSoundAction());

            actions.Add(new ParallelInterval(new MoveToObject(animWrapper, _flyingTarget)
                    {DurationInMilliseconds = ScaleTime}.WithInterpolateFunction(Vector2D.LinearInterpolation),
                new ScaleAction(animWrapper, ScaleTime, StartScale, EndScale),
                new FuncIntervalAction(() => animWrapper.PostStateMachineEvent(ShowStateId))));

            actions.Add(new EmptyIntervalAction(AnimWaitingTime));
            actions.Add(GetSoundAction(pathId, partId));
            actions.Add(anim.PostStateMachineEventAndWait("anim"));
            actions.Add(new EmptyIntervalAction(AnimWaitingTime));

            return new SequenceInterval(actions);
        }

        private AbstractIntervalAction GetZoomInSoundAction() =>
            new FuncIntervalAction(() =>
                {
                    SceneObject.FindById<SceneObject>(ZoomInAnimSoundId).PostStateMachineEvent("play");
                });

        /// <summary>
        /// The final part of a line plays that line's finish sound; any other part plays the single
        /// gong.
        /// </summary>
        private AbstractIntervalAction GetSoundAction(int pathId, int partId) => new FuncIntervalAction(() =>
        {
            var soundId = string.Empty;

            if (partId == PartsCount - 1)
            {
                soundId = string.Format(FinishAnimSoundIdPattern, pathId);
            }
            else
            {
                soundId = DominoAnimSoundId;
            }

            SceneObject.FindById<SceneObject>(soundId).PostStateMachineEvent("play");
        });

        private SceneObject LoadAnimScene(int lineId, int partId) =>
            _resourceFactory.Load<SceneObject>(string.Format(AnimScenePathPattern, lineId, partId));

        private SceneObject LoadWrapperScene() => _resourceFactory.Load<SceneObject>(AnimWrapperScenePath);

        /// <summary>
        /// The countdown is driven from OnFramePulsate on every frame until Dispose removes the
        /// handler; when it runs out, the timer manager's End is called.
        /// </summary>
        private void InitTimer()
        {
            _featureTimer = new Slot152ProgressFeatureTimer(_machineEnvironment.GetGameStateMachine<GameStateMachine<ReelsEngine.BaseGame.ReelNetAPI.SpinResponse>>(),
                _machineEnvironment.EventAggregator);
            var viewParams = new Slot152ProgressPanelViewParameters(_machineEnvironment, _featureTimer, 0);
            var timerManager = viewParams.Timer;
            _featureCountdown = new Countdown(() => timerManager.StartDateTime - DateTime.Now, timeSpan =>
                {
                    var time = timeSpan.ToTimeWithTotalHoursString().Split(':');
                    // Hours are the whole total hours in two digits, so 1 day 12 hours shows 36;
                    // minutes and seconds are the second and third colon-separated fields.
                    _timerHourts.TextRenderer.Text = $"{(int) timeSpan.TotalHours:00}";
                    _timerMinutes.TextRenderer.Text = time[1];
                    _timerSeconds.TextRenderer.Text = time[2];
                },
                () => timerManager.End());

            _machineEnvironment.Game.FramePulse.FramePulsate += OnFramePulsate;
        }

        private void OnFramePulsate(float f)
        {
            _featureCountdown?.Update();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _machineEnvironment.Game.FramePulse.FramePulsate -= OnFramePulsate;
            base.Dispose(disposing);
        }
    }
}
