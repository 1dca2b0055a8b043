/*
 * Animates the step bar of the Slot156 progress panel. Initialize looks up the numbered steps, the
 * fuses between neighbouring steps, the dynamites and a flying ball by name and caches their state
 * lengths, so it must run before any other method. InitProgress sets steps and fuses on or off
 * without animation. IncrementProgress flies the ball from each given reel icon to a step and
 * shows the step, and FallDynamite builds the reverse path from a step to a reel cell. Animations
 * run on a frame-driven launcher that pauses while the game scene is inactive.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Shared;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Utils;
using Slots.Common.Utils.AnimatePropertyActions;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot156
{
    internal class Slot156ProgressPanelViewBase : IProgressPanelView
    {
        public Vector2D HolderPosition { get; private set; }
        protected readonly IEventAggregator _eventAggregator;
        protected MachineEnvironment _machineEnvironment;
        protected ActionLauncher _actionLauncher;

        protected SceneObject[] _dinamites;
        protected SceneObject[] _steps;
        protected SceneObject[] _fuses;
        protected SceneObject _panel;
        protected SceneObject _progressBall;
        protected const string ExplodeState = "explode";
        protected const string AppearState = "appear";
        private const string BurnState = "burn";
        /// <summary>
        /// Set through WithName before Initialize, which reads it to find the panel.
        /// </summary>
        protected string PanelName = "progress_bar";

        int _explodeStateDuration;
        int _fuseBurnDuration;
        int _progressBallDuration;

        ReelEngine _reelEngine;

        protected virtual int FlyDinamitesDuration => 500;

        public Slot156ProgressPanelViewBase(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void Initialize(ProgressPanelViewParameters parameters)
        {
            var gameScene = parameters.GameScene;
            var holder = gameScene.FindById<SceneObject>("progress_bar_holder");
            HolderPosition = holder.TransformModel.Position;
            _panel = gameScene.FindById<SceneObject>(PanelName);
            _steps = ZALVETIA.Machines.Shared.Utils.FindAllByPattern(_panel, @"step_{0}", 0).Cast<SceneObject>().ToArray();
            // The explode length is read from the first step only, so it times every step; the
            // burn length likewise comes from the first fuse.
            _explodeStateDuration = (int)_steps[0].FindStateDuration(ExplodeState);
            // Fuses are numbered from 1, so _fuses[i - 1] is the fuse before step i and step 0 has
            // none.
            _fuses = ZALVETIA.Machines.Shared.Utils.FindAllByPattern(_panel, @"fuse_{0}", 1).Cast<SceneObject>().ToArray();
            _fuseBurnDuration = (int)_fuses[0].FindStateDuration(BurnState);
            _dinamites = ZALVETIA.Machines.Shared.Utils.FindAllByPattern(_panel, @"dinamit_{0}", 0).Cast<SceneObject>().ToArray();
            _progressBall = gameScene.FindById<SceneObject>("fly");
            _progressBallDuration = (int)_progressBall.FindStateDuration("show");
            _machineEnvironment = parameters.MachineEnvironment;
            _actionLauncher = new ActionLauncher(parameters.FramePulse);
            _reelEngine = parameters.MachineEnvironment.ReelEngine;
            gameScene.ActiveChanged += GameSceneActiveChanged;
        }

        public Slot156ProgressPanelViewBase WithName(string name)
        {
            this.PanelName = name;
            return this;
        }

        protected void GameSceneActiveChanged(GameComponent obj)
        {
            if (_actionLauncher != null && _actionLauncher.Started)
            {
                // Only a started launcher is paused or resumed, and the pause follows the scene's
                // active flag.
                _actionLauncher.Pause = !obj.Active;
            }

        }

        public void InitProgress(int value, int size, double coins)
        {
            // Example: value 2 with size 4 turns steps 0 and 1 on and steps 2 and 3 off. The fuse
            // before step 1 goes on, and those before steps 2 and 3 go off.
            for (var i = 0; i < size; i++)
            {
                var stateName = i < value ? "on" : "off";
                _steps[i].PostStateMachineEvent(stateName);
                if (i > 0)
                {
                    _fuses[i - 1].PostStateMachineEvent(stateName);
                }
            }
        }

        public Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons)
        {
            // The free-spin panel passes 0 when the round ends, so nothing is drawn then.
            if (value == 0)
            {
                return Task.CompletedTask;
            }
            var actionSequence = new List<AbstractIntervalAction>();
            for (var i = 0; icons != null && i < icons.Count; i++)
            {
                if (i == 0)
                {
                    // PopupIsOpened is sent once, as the first action, and only when there is at
                    // least one icon.
                    actionSequence.Add(new FuncIntervalAction(() =>
                        {
                            _eventAggregator.SendMessageAsync(new PopupIsOpened());
                        }));
                }

                // The icons fill the steps just below value. Example: value 5 with 2 icons gives
                // steps 3 and 4, and each of them first animates the fuse before it.
                var stepIndex = value - icons.Count + i;
                if (stepIndex > 0)
                {
                    actionSequence.Add(_fuses[stepIndex - 1].PostStateMachineEventAndWait("anim"));
                }
                actionSequence.Add(GetFlyBallAction(icons[i], _progressBall, _steps[stepIndex]));
                actionSequence.Add(_steps[stepIndex].PostStateMachineEventAndWait(AppearState));
            }
            // An empty or null icon list leaves no actions, so the launcher is not started.
            if (!actionSequence.Any())
            {
                return Task.CompletedTask;
            }
            return _actionLauncher.StartActionsAsync(actionSequence);
        }

        protected virtual AbstractIntervalAction GetFlyBallAction(IconIndex icon, SceneObject progressBall, SceneObject target)
        {
            // The ball starts at the icon's middle and moves in a straight line to the step's
            // world position over the length of its show state.
            return new SequenceInterval(new FuncIntervalAction(() =>
                    {
                        progressBall.TransformModel.Position = _reelEngine.GetIconMiddlePosition(icon);
                    }),
                new FuncIntervalAction(() => progressBall.PostStateMachineEvent("show")),
                new MoveToPositionAction(progressBall, target.TransformModel.WorldTransform.Position, _progressBallDuration)
                    .WithInterpolateFunction(Vector2D.LinearInterpolation));
        }

        public void SetActive(bool isEnable)
        {
            _panel.PostStateMachineEvent(isEnable ? "show" : "hide");
        }

        public void Skip()
        {
        }

        protected AbstractIntervalAction GetFlyBallAction(IconIndex icon, SceneObject progressBall)
        {
            return new EmptyIntervalAction(0);
        }


        public virtual AbstractIntervalAction FallDynamite(IconIndex iconIndex, int stepIndex, int dinamiteIndex, Vector2D position)
        {
            var progressBall = _dinamites[dinamiteIndex];
            // Step 0 has no fuse, so an equal wait keeps the timing the same for every step.
            var fuseLighting = stepIndex > 0
                ? _fuses[stepIndex - 1].PostStateMachineEventAndWait(BurnState)
                : new EmptyIntervalAction(_fuseBurnDuration);
            // The dynamite is first placed on the step and flies from there to the given position.
            // FallDynamites passes that position relative to the holder and always uses dynamite
            // 0.
            return new SeriesAction(new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() => { progressBall.TransformModel.Position = _steps[stepIndex].TransformModel.Position; }),
                fuseLighting,
                new FuncIntervalAction(() => _steps[stepIndex].PostStateMachineEvent(ExplodeState)),
                new EmptyIntervalAction(_explodeStateDuration - 100),
                new FuncIntervalAction(() => progressBall.PostStateMachineEvent("on")),
                new MoveToPositionAction(progressBall, position, FlyDinamitesDuration).WithInterpolateFunction(
                    Vector2D.LinearInterpolation),
                new FuncIntervalAction(() => progressBall.PostStateMachineEvent("off"))
            });
        }
    }
}
