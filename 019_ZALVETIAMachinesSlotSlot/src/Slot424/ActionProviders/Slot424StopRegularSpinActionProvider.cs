/*
 * Builds the reel-stop animation for a regular spin across several reel engines and resets the
 * MegaWays data once all of them finish. GetAction runs three steps in series: a parallel set of
 * per-engine stop actions, a stop-sound step and the reset. Each per-engine action depends on
 * whether fast spin is enabled. The normal action adds anticipation, landing animations and a
 * ways-panel update after the reel lands, while the fast action only stops the reel and updates
 * the panel. A running delay shared across engines staggers them, so each engine waits for the
 * ones before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.Config;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MegaWays;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.StagesBase;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.ActionProviders
{
    using ReelEngine = ZALVETIA.Machines.Core.ReelEngine;

    public class Slot424StopRegularSpinActionProvider : ISlotActionProvider
    {
        private const int FastSpinNoDelay = 0;
        private const int AnticipationDelay = 500;

        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IMegaWaysDataProvider _megaWaysDataProvider;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        private IList<ILandingAnimator> _landingAnimators;
        private IAnticipationProvider _anticipationProvider;
        private IStageHolder _stageHolder;
        private readonly DefaultParamsConfig _paramsConfig;
        private readonly IMultiGameConfig _multiGameConfig;
        private readonly ISlotStateProvider _slotStateProvider;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
        private readonly MegaWaysPanelController _megaWaysPanelController;
        private readonly IAnticipationConfig _anticipationConfig;

        public Slot424StopRegularSpinActionProvider(
            IReelSoundModel soundModel,
            IMultiReelEngine multiReelEngine,
            IResponseProvider<SpinResponse> responseProvider,
            IList<ILandingAnimator> landingAnimators,
            IAnticipationProvider anticipationProvider,
            IStageHolder stageHolder,
            DefaultParamsConfig paramsConfig,
            IMultiGameConfig multiGameConfig,
            ISlotStateProvider slotStateProvider,
            ISlotFastSpinConditionProvider fastSpinConditionProvider,
            MegaWaysPanelController megaWaysPanelController,
            IMegaWaysDataProvider megaWaysDataProvider,
            IAnticipationConfig anticipationConfig)
        {
            _soundModel = soundModel;
            _multiReelEngine = multiReelEngine;
            _responseProvider = responseProvider;
            _landingAnimators = landingAnimators;
            _anticipationProvider = anticipationProvider;
            _stageHolder = stageHolder;
            _paramsConfig = paramsConfig;
            _multiGameConfig = multiGameConfig;
            _slotStateProvider = slotStateProvider;
            _fastSpinConditionProvider = fastSpinConditionProvider;
            _megaWaysPanelController = megaWaysPanelController;
            _megaWaysDataProvider = megaWaysDataProvider;
            _anticipationConfig = anticipationConfig;
        }

        public AbstractIntervalAction GetAction()
        {
            var isFastSpins = _fastSpinConditionProvider.IsFastSpinEnabled();

            // The ways panel is updated from the data provider during the stops, and the provider
            // is reset only after every engine and the stop-sound step have finished.
            return new SeriesAction(
                CreateAllEnginesParallelActionWithDelay(_multiReelEngine.ReelEngines, GetStopAction),
                GetStopSoundAction(),
                new FuncIntervalAction(() => _megaWaysDataProvider.Reset(), true));
        }

        public AbstractIntervalAction CreateAllEnginesParallelActionWithDelay(
            IReadOnlyList<ReelEngine> engines,
            Func<int, AbstractIntervalAction> singleEngineFunc)
        {
            // This running stagger is shared by every invocation of the closure and starts at zero
            // on each call of this method. Engines must therefore be built in ascending index
            // order, which CreateAllEnginesActionList does.
            var delay = 0;
            Func<int, AbstractIntervalAction> stopAction = index =>
            {
                var action = singleEngineFunc.Invoke(index);
                // The wait uses the stagger accumulated before this engine, so the first active
                // engine waits 0 ms.
                var waitAction = new EmptyIntervalAction(delay);
                // Maps the engine index to a reel position by integer division; with ReelCount 6
                // the divisor is 5, so engines 0 to 4 give 0 and engines 5 to 9 give 1.
                var reelIndex = index / (_paramsConfig.ReelCount - 1);

                // Each landing animator contributes its delay for this engine and reel; an empty
                // animator list adds 0.
                var delayForReel = _landingAnimators.Sum(l => l.GetDelayForReel(index, reelIndex));
                // A reel with anticipation adds its full anticipation duration plus 500 ms;
                // otherwise the configured acceleration duration is added.
                delayForReel += _anticipationProvider.HasAnticipation(reelIndex)
                    ? _anticipationConfig.Duration + AnticipationDelay
                    : _anticipationConfig.AccelerationDuration;
                // Example: landing delays totalling 100 and an acceleration duration of 200 give
                // 300. Engine 0 then waits 0 with duration 300, and a next engine with the same
                // values waits 300 with duration 600.
                delay += delayForReel;

                // With fast spin enabled, the stagger is forced back to 0, so as long as fast spin
                // stays on every wait and duration is 0.
                delay = _fastSpinConditionProvider.IsFastSpinEnabled() ? FastSpinNoDelay : delay;
                // The duration is set to the running total rather than to this engine's own delay.
                AbstractIntervalAction result = new SeriesAction(waitAction, action) {DurationInMilliseconds = delay};
                return result;
            };

            var actions = CreateAllEnginesActionList(engines, stopAction);
            // With no active engines, an empty zero-length action is returned instead of a
            // parallel one.
            var result = actions.Count > 0
                ? (AbstractIntervalAction) new ParallelInterval(actions)
                : new EmptyIntervalAction(0);
            return result;
        }

        private static List<AbstractIntervalAction> CreateAllEnginesActionList(
            IReadOnlyList<ReelEngine> engines,
            Func<int, AbstractIntervalAction> singleEngineFunc)
        {
            var actions = new List<AbstractIntervalAction>();
            for (var i = 0; i < engines.Count; i++)
            {
                // Inactive engines are skipped, so they get no action and add nothing to the
                // stagger, while active engines keep their original index.
                if (engines[i].Active)
                {
                    actions.Add(singleEngineFunc.Invoke(i));
                }
            }

            return actions;
        }

        private AbstractIntervalAction GetSingleStopAction(int engineIndex)
        {
            var i = engineIndex;
            var gameConfig = _slotStateProvider.IsFreespins
                ? _multiGameConfig.GameConfigs[i].FreeSpinConfig
                : _multiGameConfig.GameConfigs[i].RegularSpinConfig;
            var reelPosition = i / (_paramsConfig.ReelCount - 1);

            // For each reel, in order: start anticipation tied to the current stage's cancellation
            // token, hold for the anticipation duration if that reel anticipates, stop on the
            // response's view reel, play the landing animations, wait for the stop, end all
            // anticipations and show the current MegaWays count on the panel.
            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[i], _soundModel, BuildType.Series)
                .AddReelStopSound()
                .AddReelStopAction(
                    (rb, reelIndex) =>
                    {
                        rb
                            .AddStartAnticipationForReel(
                                reelPosition,
                                _anticipationProvider,
                                _stageHolder.CurrentStage.StageCancellationToken)
                            .AddDelayIf(_anticipationConfig.Duration,
                                () => _anticipationProvider.HasAnticipation(reelPosition))
                            .AddReelStop(_responseProvider.Current.ViewReels[reelPosition])
                            .AddLandingAnimation(_landingAnimators, engineIndex)
                            .AddWaitReelStop()
                            .AddStopAllAnticipations()
                            .AddCustom(new FuncIntervalAction(() =>
                                    _megaWaysPanelController.SetWaysValue(_megaWaysDataProvider.GetMegaWaysCount().ToString()),
                                true));
                    }, BuildType.Segments)
                .AddWaitSlotStop()
                .Build();
        }

        /// <summary>
        /// The fast-spin stop is built in Allegro mode with no anticipation or landing animation,
        /// and the ways panel is updated once after the reel-stop step.
        /// </summary>
        private AbstractIntervalAction FastSpinStopAction(int engineIndex)
        {
            var reelPosition = engineIndex / (_paramsConfig.ReelCount - 1);

            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel, BuildType.Allegro)
                .AddReelStopSound()
                .AddReelStopAction(
                    (rb, reelIndex) =>
                    {
                        rb.AddReelStop(_responseProvider.Current.ViewReels[reelPosition]);
                    }, BuildType.Segments)
                .AddCustom(new FuncIntervalAction(() =>
                        _megaWaysPanelController.SetWaysValue(_megaWaysDataProvider.GetMegaWaysCount().ToString()),
                    true))
                .AddWaitSlotStop()
                .Build();
        }

        private bool RegularStopDelay()
        {
            return !_fastSpinConditionProvider.IsFastSpinEnabled();
        }

        private AbstractIntervalAction GetStopSoundAction()
        {
            // The start sound fades unless autospins or free spins are active; in that case it
            // keeps playing.
            var result = (!_slotStateProvider.IsAutospins && !_slotStateProvider.IsFreespins)
                ? (AbstractIntervalAction) new FadeStopSoundAction(_soundModel.GetStartSpinSound().ToSoundWrapper())
                : new EmptyIntervalAction(0);
            return result;
        }

        /// <summary>
        /// Fast spin is checked for each engine when its action is built, not when the action runs.
        /// </summary>
        private AbstractIntervalAction GetStopAction(int engineIndex)
        {
            return _fastSpinConditionProvider.IsFastSpinEnabled()
                ? FastSpinStopAction(engineIndex)
                : GetSingleStopAction(engineIndex);
        }
    }
}
