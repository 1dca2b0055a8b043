/*
 * Wraps each line-animation plan of BaseActionPlanBuilder (regular, free spins, auto spins and
 * scatter) with a super-stack step. Each build asks the stack detector for a super stack in the
 * current spin response. If none is valid, the base plan is returned unchanged. Otherwise the
 * super-stack action runs before the base plan; the regular and scatter plans also stop the
 * start-spin sound first. The super-stack action starts the big-video activator, "repeated"
 * animations on additional icons and, optionally, the icon sound in parallel. It then waits for
 * the video's duration and stops them all in parallel.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.GameStateMachine.States;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    internal class BigVideoActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// Receives the super stack size packed into one number as Width*10 + Height in every
        /// Start, Stop and AnimationDuration call.
        /// </summary>
        protected readonly IReelAnimationActivator _bigVideoActivator;
        private readonly GameStateMachine<SpinResponse> _gameStateMachine;
        private readonly IIconModel _iconModel;
        protected readonly BaseStackDetector _stackDetector;

        /// <summary>
        /// Read anew on each access from the state machine's Stop state, so each build uses the
        /// response current at build time.
        /// </summary>
        protected SpinResponse CurrentResponse
        {
            get { return _gameStateMachine.Stop.CurrentResponse; }
        }

        /// <summary>
        /// Protected switch that lets derived builders leave the icon sound out of the super-stack
        /// action.
        /// </summary>
        protected bool _isPlayIconSound = true;

        public BigVideoActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, GameStateMachine<SpinResponse> gameStateMachine, IIconModel iconModel, IReelAnimationActivator bigVideoActivator, BaseStackDetector stackDetector) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _bigVideoActivator = bigVideoActivator;
            _gameStateMachine = gameStateMachine;
            _iconModel = iconModel;
            _stackDetector = stackDetector;
        }

        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            var superStack = _stackDetector.GetSuperStack(CurrentResponse);
            if (!superStack.IsValid)
                return base.BuildRegularLineAnimation(winLines, viewReels, config, sounds);

            // Stopping the start-spin sound first keeps it from overlapping the super-stack video
            // and icon sound.
            return
                new SequenceInterval(
                    ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()),
                    GetSuperStackAction(superStack),
                    base.BuildRegularLineAnimation(winLines, viewReels, config, sounds)
                    );
        }

        /// <summary>
        /// Unlike the regular and scatter plans, the free-spins plan leaves the start-spin sound
        /// running.
        /// </summary>
        public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IReelSoundModel sounds)
        {
            var superStack = _stackDetector.GetSuperStack(CurrentResponse);
            if (!superStack.IsValid)
                return base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds);

            return
               new SequenceInterval(
                   GetSuperStackAction(superStack),
                   base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds));
        }

        /// <summary>
        /// Like free spins, the auto-spins plan does not stop the start-spin sound.
        /// </summary>
        public override AbstractIntervalAction BuildAutoSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            var superStack = _stackDetector.GetSuperStack(CurrentResponse);
            if (!superStack.IsValid)
                return base.BuildAutoSpinsLineAnimation(winLines, viewReels, config, sounds);

            return
                new SequenceInterval(
                    GetSuperStackAction(superStack),
                    base.BuildAutoSpinsLineAnimation(winLines, viewReels, config, sounds)
                    );
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            var superStack = _stackDetector.GetSuperStack(CurrentResponse);
            if (!superStack.IsValid)
                return base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds);

            return
                new SequenceInterval(
                    ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()),
                    GetSuperStackAction(superStack),
                    base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds)
                    );
        }

        protected AbstractIntervalAction GetSuperStackAction(SuperStackDescription superStack)
        {
            // Start and Stop are wrapped in FuncIntervalAction so the video starts when the plan
            // runs, not when it is built.
            var startActions = new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() =>
                {
                    // A 3-wide, 4-tall stack encodes as 3*10 + 4 = 34.
                    // BigVideoActivator.GetScenePath splits this back into 3 and 4, which
                    // round-trips only while Height is below 10.
                    _bigVideoActivator.Start(superStack.Position.X, superStack.Position.Y, superStack.IconId, (superStack.Size.Width * 10) + superStack.Size.Height);
                })
            };
            var stopActions = new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() =>
                {
                    _bigVideoActivator.Stop(superStack.Position.X, superStack.Position.Y, superStack.IconId, (superStack.Size.Width*10) + superStack.Size.Height);
                })
            };
            // Each additional icon gets a matching start and stop of the "repeated" animation, so
            // all of them run alongside the video.
            foreach (var icon in superStack.AdditionalIcons)
            {
                startActions.Add(ActionPlans.Line.StartAnimationOnIcon(engine, icon.ReelId, icon.RowId, "repeated"));
                stopActions.Add(ActionPlans.Line.StopAnimationOnIcon(engine, icon.ReelId, icon.RowId, "repeated"));
            }
            if (_isPlayIconSound)
            {
                startActions.Add(ActionPlans.Sounds.Play(_iconModel.GetIconSound(superStack.IconId)));
                stopActions.Add(ActionPlans.Sounds.Stop(_iconModel.GetIconSound(superStack.IconId)));
            }

            var startAction = new ParallelInterval(startActions);
            var stopAction = new ParallelInterval(stopActions);

            // The delay length is computed while the plan is built. With BigVideoActivator, this
            // AnimationDuration call already loads the video scene at that point.
            return
                new SequenceInterval(
                    startAction,
                    ActionPlans.Delay(_bigVideoActivator.AnimationDuration(superStack.Position.X, superStack.Position.Y, superStack.IconId, (superStack.Size.Width * 10) + superStack.Size.Height)),
                    stopAction
                    );
        }
    }
}
