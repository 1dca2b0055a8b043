/*
 * Builds the re-spin start sequence for every reel engine. Each engine first shows the current
 * re-spin count and waits. It then starts all its reels while the indicator drops by one.
 * GetSingleEngineAction builds each engine's sequence, and the engine collection helper combines
 * them, with DelayPerReelStop as its delay. The counts are read from the current SpinResponse
 * inside the lambdas, so each value is taken when its step runs, not when the action is built.
 */
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ActionProviders
{
    public class Slot451ReSpinSlotStartActionProvider : ISlotActionProvider
    {
        private const int DelayPerReelStop = 100;
        private const int ReSpinCounterStartDelay = 300;
        private const int ReSpinSpinStartDelay = 1000;

        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;
        private readonly IMultiGameConfig _gameConfig;
        private readonly IResponseProvider<Slot451MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<SpinResponse> _spinResponse;
        private readonly ICustomReSpinsIndicatorController _reSpinCounterController;

        public Slot451ReSpinSlotStartActionProvider(
            IMultiReelEngine multiReelEngine,
            IReelSoundModel soundModel,
            IMultiEngineReelsLinesObject linesObject,
            IMultiGameConfig gameConfig,
            IResponseProvider<Slot451MaasSpinModel> responseProvider,
            ICustomReSpinsIndicatorController reSpinCounterController,
            IResponseProvider<SpinResponse> spinResponse)
        {
            _multiReelEngine = multiReelEngine;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _gameConfig = gameConfig;
            _responseProvider = responseProvider;
            _reSpinCounterController = reSpinCounterController;
            _spinResponse = spinResponse;
        }

        public AbstractIntervalAction GetAction()
        {
            // GetSingleEngineAction is invoked with each engine index, and the resulting
            // per-engine actions are joined into one parallel action.
            return _multiReelEngine.ReelEngines.CreateAllEnginesParallelActionWithDelay(GetSingleEngineAction, DelayPerReelStop);
        }
        
        private AbstractIntervalAction GetSingleEngineAction(int engineIndex)
        {
            // Lines are cleared, then every reel listed by GetStartingReels accelerates with the
            // engine's regular acceleration duration and spin speed. The builder then waits until
            // each reel has reached speed.
            var startingReelsAction = new SlotStartActionBuilder(
                    _multiReelEngine.ReelEngines[engineIndex],
                    _soundModel,
                    _linesObject.MultiLinesRenderObjects[engineIndex],
                    _gameConfig.GameConfigs[engineIndex].RegularSpinConfig,
                    BuildType.SingleAction)
                .AddClearLines()
                .AddExactReelsStart(GetStartingReels(engineIndex), (b, i) =>
                {
                    b.AddStartSpin(
                            _gameConfig.GameConfigs[engineIndex].RegularSpinConfig.AccelerationDuration,
                            _gameConfig.GameConfigs[engineIndex].RegularSpinConfig.SpinSpeed,
                            1)
                        .AddWaitReelAccelerated();
                }, BuildType.MultiAction)
                .Build();

            // Runs alongside the reel start: after ReSpinCounterStartDelay it lowers the indicator
            // to ReSpinCount - 1.
            var updateReSpinCounter = new SeriesAction(
                new DelayAction(ReSpinCounterStartDelay),
                new FuncIntervalAction(() =>
                {
                    _reSpinCounterController.UpdateIndicator(_spinResponse.Current.ReSpinCount - 1);
                }));

            // Order per engine: show ReSpinCount, wait ReSpinSpinStartDelay, then start the reels
            // and count down together. With ReSpinCount 3 the indicator shows 3, and after 1000 +
            // 300 it shows 2.
            return new SeriesAction(
                new FuncIntervalAction(() =>
                {
                    _reSpinCounterController.UpdateIndicator(_spinResponse.Current.ReSpinCount);
                }),
                new DelayAction(ReSpinSpinStartDelay),
                new ParallelInterval(
                    startingReelsAction,
                    updateReSpinCounter
                )
            );
        }

        /// <summary>
        /// Returns every reel index of the engine in order, from 0 to ReelCount - 1; a ReelCount of
        /// zero gives an empty array.
        /// </summary>
        private int[] GetStartingReels(int engineIndex)
        {
            var engine = _multiReelEngine.ReelEngines[engineIndex];
            
            List<int> reels = new();
            for (int i = 0; i < engine.ReelConfig.ReelCount; i++)
            {
                reels.Add(i);
            }

            return reels.ToArray();
        }
    }
}
