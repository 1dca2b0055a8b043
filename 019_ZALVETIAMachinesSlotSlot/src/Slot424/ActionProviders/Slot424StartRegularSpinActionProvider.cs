/*
 * Builds the reel-start animation for a regular spin across several reel engines. GetAction passes
 * GetSingleAction to the engine list's CreateAllEnginesParallelActionWithDelay to obtain the
 * combined action. Each per-engine action depends on whether fast spin is enabled at the moment it
 * is built. The fast path stops animations and runs a single fast-spin start action. The normal
 * path stops animations, may start the looping spin sound, clears win lines and starts the reels
 * using the acceleration, speed and start delay from the regular spin config.
 */
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Actions;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.ActionProviders
{
    public class Slot424StartRegularSpinActionProvider : ISlotActionProvider
    {
        /// <summary>
        /// Added to the configured spin speed when fast spin is enabled.
        /// </summary>
        private const int FastSpinExtraDelay = 500;

        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IGameConfig _gameConfig;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
        private readonly FastSpinDataProvider _fastSpinDataProvider;
        private readonly ICondition _isAnyFreeSpins;
        private readonly ICondition _isFreeSpinsEnd;

        public Slot424StartRegularSpinActionProvider(
            IMultiReelEngine multiReelEngine,
            IGameConfig gameConfig,
            IReelSoundModel soundModel,
            IMultiEngineReelsLinesObject linesObject,
            ISlotFastSpinConditionProvider fastSpinConditionProvider,
            FastSpinDataProvider fastSpinDataProvider,
            IConditionProvider conditionProvider)
        {
            _multiReelEngine = multiReelEngine;
            _gameConfig = gameConfig;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _fastSpinConditionProvider = fastSpinConditionProvider;
            _fastSpinDataProvider = fastSpinDataProvider;
            // Both conditions are fetched once by name and evaluated each time a normal-path
            // action is built.
            _isAnyFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
            _isFreeSpinsEnd = conditionProvider.GetCondition<ICondition>("IsFreeSpinsEnd");
        }

        public AbstractIntervalAction GetAction()
        {
            // GetSingleAction receives each engine's index in the multi-reel engine's ReelEngines
            // list.
            return _multiReelEngine.ReelEngines.CreateAllEnginesParallelActionWithDelay(GetSingleAction);
        }

        public AbstractIntervalAction GetSingleAction(int engineIndex)
        {
            // Fast spin is read on each call, so a change between calls can send different engines
            // down different paths.
            var isFastSpins = _fastSpinConditionProvider.IsFastSpinEnabled();
            var spinSpeed = isFastSpins
                ? _gameConfig.RegularSpinConfig.SpinSpeed + FastSpinExtraDelay
                : _gameConfig.RegularSpinConfig.SpinSpeed;
            var spinDelay = isFastSpins
                ? 0
                : _gameConfig.RegularSpinConfig.SpinStartDelay;

            if (isFastSpins)
            {
                // Both branches first stop the animations of every engine, not just the one at
                // engineIndex, before this engine's start step.
                return new SeriesAction(
                    new FuncIntervalAction(
                        () => _multiReelEngine.ReelEngines.ForEach(x => x.StopAllAnimations()), true),
                    new StartFastSpinAction(
                        _fastSpinDataProvider,
                        _multiReelEngine.ReelEngines[engineIndex],
                        _linesObject.MultiLinesRenderObjects[engineIndex],
                        _soundModel.GetStartSpinSound(),
                        _gameConfig.RegularSpinConfig));
            }

            // The normal path runs in series: stop all animations, the optional looped start
            // sound, clear lines, then each reel starts in its own segment and waits until it is
            // accelerated. The sound is added only outside free spins or on the spin where free
            // spins end.
            return new SlotStartActionBuilder(
                    _multiReelEngine.ReelEngines[engineIndex],
                    _soundModel,
                    _linesObject.MultiLinesRenderObjects[engineIndex],
                    _gameConfig.RegularSpinConfig,
                    BuildType.Series
                )
                .AddCustom(new FuncIntervalAction(
                    () => _multiReelEngine.ReelEngines.ForEach(x => x.StopAllAnimations()), true))
                .AddCustomIf(
                    new PlaySoundLoopedAction(_soundModel.GetStartSpinSound()),
                    () => !_isAnyFreeSpins.IsSatisfied() || _isFreeSpinsEnd.IsSatisfied())
                .AddClearLines()
                .AddReelsStart(
                    (b, i) => b.AddStartSpinWithDelayBetweenReels(
                            _gameConfig.RegularSpinConfig.AccelerationDuration,
                            spinSpeed,
                            spinDelay)
                        .AddWaitReelAccelerated(),
                    BuildType.Segments
                )
                .Build();
        }
    }
}
