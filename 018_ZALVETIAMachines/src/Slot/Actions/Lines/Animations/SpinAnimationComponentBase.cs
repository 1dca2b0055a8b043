using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evtero;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Actions.Lines.Animations
{
    /// <summary>
    /// What the spin animation components share: they put the animations of their part of a spin (start, stop, wins)
    /// on the game state machine's transitions, built from the slot's configs, sounds, reels and lines when the
    /// transition runs. On a slot of several reel engines, every engine that plays starts with the slot's and stops
    /// on its part of the response, one after another.
    /// </summary>
    public abstract class SpinAnimationComponentBase : SlotComponent
    {
        protected List<int> _wildsIconsIndexes;
        protected List<int> _bonusIconsIndexes;
        protected List<int> _scatterIconsIndexes;
        protected SlotStateProvider _slotState;

        // A multi-engine slot's engines and each one's game config, response part, parameters and lines, in the
        // engines' order (null on a slot of one engine).
        protected IReadOnlyList<ZALVETIA.Machines.Core.ReelEngine> _reelEngines;
        protected ReadOnlyCollection<IGameConfig> _gameConfigs;
        protected MultiEngineResponseHolder _responseHolder;
        protected MultiEngineSlotParams _slotParams;
        protected IReadOnlyList<IReelsLinesObject> _linesRenderObjects;

        protected BaseActionPlanBuilder ActionPlanBuilder => MachineEnvironment.GetActionPlanBuilder<BaseActionPlanBuilder>();

        public override void Initialize()
        {
            base.Initialize();
            _slotState = MachineEnvironment.SlotState;
            _wildsIconsIndexes = MachineEnvironment.SlotParams.WildIcons.Select(icon => icon.IconIndex).ToList();
            _bonusIconsIndexes = MachineEnvironment.SlotParams.BonusIcons.Select(icon => icon.IconIndex).ToList();
            _scatterIconsIndexes = MachineEnvironment.SlotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList();
            if (MachineEnvironment is MultiEngineMachineEnvironment multiEngine && multiEngine.MultiReelEngines != null)
            {
                _reelEngines = multiEngine.MultiReelEngines.ReelEngines;
                _gameConfigs = Enumerable.Repeat(MachineEnvironment.GameConfig, _reelEngines.Count).ToList().AsReadOnly();
                _responseHolder = multiEngine.MultiResponseHolder;
                _slotParams = multiEngine.MultiSlotParams;
                // The slot's lines drawn for each engine (nothing makes an engine's own lines object yet).
                _linesRenderObjects = Enumerable.Repeat(MachineEnvironment.LineRenderObject, _reelEngines.Count).ToList();
            }
            if (GameStateMachine != null)
            {
                CreateAnimations();
            }
        }

        /// <summary>Puts the component's animations on the state machine's transitions.</summary>
        protected abstract void CreateAnimations();

        protected IReelSoundModel GetRegularSoundModel() => MachineEnvironment.RegularSpinSoundModel;

        /// <summary>
        /// A multi-engine slot's scatter win: each engine that plays shows its own on its part of the view, with its
        /// own free spins' config, all at once.
        /// </summary>
        protected AbstractIntervalAction CreateAllEnginesScatterAnimation()
        {
            return _reelEngines.CreateAllEnginesParallelAction(i => new ScatterLineAction(_reelEngines[i], _responseHolder.SubViewReels[i],
                _responseHolder.SubWinLines[i], _slotParams.MultiLineModels[i], _linesRenderObjects[i], _gameConfigs[i].FreeSpinConfig,
                "repeated", GetRegularSoundModel().GetWinSound(), GetRegularSoundModel().GetStartSpinSound(),
                _slotParams.Params[i].ScatterIcons.Select(icon => icon.IconIndex).ToList()));
        }

        protected ISpinConfig GetRegularSpinConfig() => MachineEnvironment.GameConfig.RegularSpinConfig;

        /// <summary>The reels start spinning (lines and wilds cleared, the spin sound looping).</summary>
        protected virtual AbstractIntervalAction CreateStartSpinAnimation()
        {
            return CreateStartSpinAnimation(GetRegularSpinConfig());
        }

        protected virtual AbstractIntervalAction CreateStartSpinAnimation(ISpinConfig spinConfig)
        {
            var start = ActionPlanBuilder.BuildStartSpinPlan(spinConfig, GetRegularSoundModel(), MachineEnvironment.GameConfig.AnticipationConfig);
            if (_reelEngines == null)
                return start;
            // The slot's engine starts with the plan (its lines cleared, the spin sound) while it plays (200's re-spins switch it
            // off: started, it would never stop); the others beside it.
            return new ParallelInterval(MachineEnvironment.ReelEngine.Active ? start : new EmptyIntervalAction(0), _reelEngines.CreateAllEnginesParallelAction(i => _reelEngines[i] == MachineEnvironment.ReelEngine
                ? new EmptyIntervalAction(0)
                : ActionPlans.Spin.SpinStart(_reelEngines[i], spinConfig.SpinStartDelay, new Vector2D(0, spinConfig.SpinSpeed),
                    spinConfig.AccelerationDuration)));
        }

        protected virtual AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            return CreateSlotStopAction(response, GetRegularSpinConfig(), GetRegularSoundModel());
        }

        /// <summary>The reels stop on the response's icons (with anticipation where the config asks for it).</summary>
        protected virtual AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            if (_reelEngines != null)
            {
                return new SequenceInterval(
                    _reelEngines.CreateAnticipationAllEnginesSeriesAction(_gameConfigs, i => ActionPlans.Spin.RegularSpinStop(_reelEngines[i],
                        spinConfig.SpinStopDelay, _responseHolder.SubViewReels[i], soundModel)),
                    ActionPlans.Sounds.FadeStop(soundModel.GetStartSpinSound()));
            }
            return ActionPlanBuilder.CheckAnticipationsBehavior(response.ViewReels, MachineEnvironment.GameConfig.AnticipationConfig,
                spinConfig, soundModel);
        }
    }
}
