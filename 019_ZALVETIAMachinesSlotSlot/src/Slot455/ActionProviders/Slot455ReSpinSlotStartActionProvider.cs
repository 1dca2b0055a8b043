/*
 * Builds the start action for a re-spin across all reel engines. Engines outside the re-spin
 * mode's index list get an empty action. Each engine in that list clears its lines, then
 * accelerates all of its reels in parallel using its own regular spin config. The re-spin
 * indicator is updated twice around that start: first to the response's ReSpinCount, then to one
 * less after a configured delay while the reels are spinning. The per-engine actions are combined
 * by MultiEngineUtils with DelayPerReelStop as the delay between engines.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;


namespace ZALVETIA.Machines.Slot.Slot.Slot455.ActionProviders
{
    public class Slot455ReSpinSlotStartActionProvider : ISlotActionProvider
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;
        private readonly IMultiGameConfig _gameConfig;
        private readonly IResponseProvider<SpinResponse> _spinResponse;
        private readonly ICustomReSpinsIndicatorController _reSpinCounterController;
        private readonly Slot455SwitcherConfig _switcherConfig;
        private readonly Slot455ReSpinsConfig _reSpinsConfig;


        public Slot455ReSpinSlotStartActionProvider(IMultiReelEngine multiReelEngine,
            IReelSoundModel soundModel,
            IMultiEngineReelsLinesObject linesObject,
            IMultiGameConfig gameConfig,
            ICustomReSpinsIndicatorController reSpinCounterController,
            IResponseProvider<SpinResponse> spinResponse,
            Slot455ReSpinsConfig reSpinsConfig,
            Slot455SwitcherConfig switcherConfig)
        {
            _multiReelEngine = multiReelEngine;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _gameConfig = gameConfig;
            _reSpinCounterController = reSpinCounterController;
            _spinResponse = spinResponse;
            _reSpinsConfig = reSpinsConfig;
            _switcherConfig = switcherConfig;
        }

        public AbstractIntervalAction GetAction()
        {
            return MultiEngineUtils.CreateAllEnginesParallelActionWithDelay(_multiReelEngine.ReelEngines,
                GetSingleEngineAction,
                _reSpinsConfig.DelayPerReelStop);
        }

        private AbstractIntervalAction GetSingleEngineAction(int engineIndex)
        {
            // Membership is checked against the engine indexes configured for ReSpinMode. Engines
            // not in that list get an empty action, so they stay still but still keep their slot
            // in the combined action.
            if (!_switcherConfig.GetModeEngineIndexes(_switcherConfig.ReSpinMode).Contains(engineIndex))
            {
                return new Evtero.Actions.Interval.EmptyIntervalAction();
            }

            // Every reel index from GetStartingReels is started in parallel. Each reel starts
            // spinning with the engine's acceleration duration and spin speed and then waits until
            // it reaches speed.
            var normalSlotAction = new SlotStartActionBuilder(
                    _multiReelEngine.ReelEngines[engineIndex],
                    _soundModel,
                    _linesObject.MultiLinesRenderObjects[engineIndex],
                    _gameConfig.GameConfigs[engineIndex].RegularSpinConfig,
                    BuildType.List)
                .AddClearLines()
                .AddExactReelsStart(GetStartingReels(engineIndex), (b, i) =>
                    {
                        b
                            .AddStartSpin(_gameConfig.GameConfigs[engineIndex].RegularSpinConfig.AccelerationDuration,
                                _gameConfig.GameConfigs[engineIndex].RegularSpinConfig.SpinSpeed)
                            .AddWaitReelAccelerated();

                    },
                    BuildType.Parallel)
                .Build();

            // The count is read from _spinResponse.Current when this step runs, not when the
            // action is built. After ReSpinCounterStartDelay the indicator is set to ReSpinCount -
            // 1.
            var counterDelayAction = new SeriesAction(new DelayAction(_reSpinsConfig.ReSpinCounterStartDelay),
                    new Evtero.Actions.FuncIntervalAction(
                        () => { _reSpinCounterController.UpdateIndicator(_spinResponse.Current.ReSpinCount - 1); },
                        true));
            

            // Order: set the indicator to ReSpinCount, wait ReSpinSpinStartDelay, then start the
            // reels while the delayed counter update runs alongside. For example, with ReSpinCount
            // 3 the indicator shows 3, then 2 while the reels spin.
            var respinAction = new SeriesAction(
                    new Evtero.Actions.FuncIntervalAction(
                        () => _reSpinCounterController.UpdateIndicator(_spinResponse.Current.ReSpinCount), true),
                    new DelayAction(_reSpinsConfig.ReSpinSpinStartDelay),
                    new ParallelInterval(normalSlotAction, counterDelayAction));
            
            return respinAction;
        }


        /// <summary>
        /// Returns every reel index of the engine in order, for example [0, 1, 2, 3, 4] for 5
        /// reels, or an empty array when ReelCount is 0.
        /// </summary>
        private int[] GetStartingReels(int engineIndex)
        {
            var startingReels = new List<int>();
            var engine = _multiReelEngine.ReelEngines[engineIndex];
            for (int i = 0; i < engine.ReelConfig.ReelCount; i++)
            {
                startingReels.Add(i);
            }
            return startingReels.ToArray();
        }
    }
}
