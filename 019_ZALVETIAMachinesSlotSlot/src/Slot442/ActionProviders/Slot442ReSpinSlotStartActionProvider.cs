/*
 * Builds the start animation for a re-spin. It takes the engines listed for the re-spin game mode
 * and drops any whose anchor point already holds a sticky icon. The remaining engines are ordered
 * by Shuffle and each gets a start action with its own delay, and these run one after another. In
 * parallel, a short delay runs and then the re-spin indicator is updated. The shared input is the
 * current spin response, which is read only when the counter update actually runs.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.ActionProviders
{
    public class Slot442ReSpinSlotStartActionProvider : ISlotActionProvider
    {
        /// <summary>
        /// Delay passed to the DelayAction that runs before the re-spin indicator update, so the
        /// counter changes a little after the engine starts begin.
        /// </summary>
        private const int ReSpinCounterStartDelay = 300;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IMultiReelEngineHelper _reelEngineHelper;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;
        private readonly IMultiGameConfig _gameConfig;
        private readonly Slot442SwitcherConfig _switcherConfig;
        private readonly IResponseProvider<SpinResponse> _spinResponse;
        private readonly ICustomReSpinsIndicatorController _reSpinCounterController;
        private readonly IStickyIconController _stickyIconController;
        private readonly Slot442MainConfig _mainConfig;

        public Slot442ReSpinSlotStartActionProvider(IMultiReelEngine multiReelEngine, IReelSoundModel soundModel,
            IMultiEngineReelsLinesObject linesObject, IMultiGameConfig gameConfig,
            ICustomReSpinsIndicatorController reSpinCounterController, IResponseProvider<SpinResponse> spinResponse,
            Slot442SwitcherConfig switcherConfig, IStickyIconController stickyIconController, 
            IMultiReelEngineHelper reelEngineHelper, 
            Slot442MainConfig mainConfig)
        {
            _multiReelEngine = multiReelEngine;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _gameConfig = gameConfig;
            _reSpinCounterController = reSpinCounterController;
            _spinResponse = spinResponse;
            _switcherConfig = switcherConfig;
            _stickyIconController = stickyIconController;
            _reelEngineHelper = reelEngineHelper;
            _mainConfig = mainConfig;
        }

        /// <summary>
        /// The result is a ParallelInterval, so the engine-start series and the counter update run
        /// together, and the whole action lasts as long as the longer of the two.
        /// </summary>
        public AbstractIntervalAction GetAction()
        {
            // Only engines without a sticky icon are started; stickied engines keep their symbols
            // and get no start action at all.
            var onlyFreeReels = GetStartingReels();
            onlyFreeReels.Shuffle();
            var enginesStart = CreateAllEnginesStart(onlyFreeReels);
            var engineStartSeries = new SeriesAction(
                new DelayAction(ReSpinCounterStartDelay),
                new FuncIntervalAction(() => { _reSpinCounterController.UpdateIndicator(_spinResponse.Current.ReSpinCount - 1); })
            );
            return new ParallelInterval(
                new SeriesAction(enginesStart),
                engineStartSeries
            );
        }

        /// <summary>
        /// Turns the start order into one delay-plus-start pair per engine, in the same order. Each
        /// pair lasts as long as the longer of its delay and its start action.
        /// </summary>
        private List<AbstractIntervalAction> CreateAllEnginesStart(IList<int> startingOrder)
        {
            // With no free engines, a single zero-length action is returned, so the caller's
            // SeriesAction still has one element and finishes at once.
            if (!startingOrder.Any())
            {
                return new List<AbstractIntervalAction>
                {
                    new EmptyIntervalAction(0)
                };
            }

            var result = new List<AbstractIntervalAction>();
            for (var i = 0; i < startingOrder.Count; i++)
            {
                // Integer division rounds i down to a multiple of LineCount, so with LineCount 3
                // the indices 0–2 get 0 and 3–5 get 3. LineCount must not be zero, or the division
                // throws. Because the pairs run in a series, these delays add up rather than
                // overlap.
                var delay = new EmptyIntervalAction(i / _mainConfig.ParamsConfig.LineCount * _mainConfig.ParamsConfig.LineCount);
                var singleEngineAction = GetSingleEngineAction(startingOrder[i]);
                result.Add(new ParallelInterval(delay, singleEngineAction));
            }

            return result;
        }

        /// <summary>
        /// Builds one engine's start. It clears that engine's line render object, then starts only
        /// reel 0 with the engine's acceleration duration and spin speed, using the rolling sound.
        /// </summary>
        private AbstractIntervalAction GetSingleEngineAction(int engineIndex)
        {
            // The builder uses this engine's regular spin config. The lambda uses engineIndex,
            // not the reel index it is handed.
            return new SlotStartActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel,
                    _linesObject.MultiLinesRenderObjects[engineIndex],
                    _gameConfig.GameConfigs[engineIndex].RegularSpinConfig, BuildType.WithRollingSound)
                .AddClearLines()
                .AddSingleReelStart(0, (b, index) =>
                {
                    b.AddStartSpin(_gameConfig.GameConfigs[engineIndex].RegularSpinConfig.AccelerationDuration,
                        _gameConfig.GameConfigs[engineIndex].RegularSpinConfig.SpinSpeed);
                }, BuildType.WithRollingSound)
                .Build();
        }

        private int[] GetStartingReels()
        {
            // First throws InvalidOperationException when no switcher has the re-spin game mode. A
            // mode with an empty engine list gives an empty result.
            var onlyFreeEnginesIndexes = _switcherConfig.SlotSwitchers.First(x => x.GameMode == _switcherConfig.ReSpinMode).EngineIndexes.ToList();
            var indexes = new List<int>();
            foreach (var engineIndex in onlyFreeEnginesIndexes)
            {
                // This point is the position that is checked against the sticky icon controller.
                // It is the only test used to decide whether an engine is skipped.
                var engineBottomPoint = _reelEngineHelper.GetReelEnginePointLocation(engineIndex);
                if (!IsStickied(engineBottomPoint))
                {
                    indexes.Add(engineIndex);
                }
            }
            return indexes.ToArray();
        }

        private bool IsStickied(Point point)
        {
            return _stickyIconController.IsExists(point);
        }
    }
}
