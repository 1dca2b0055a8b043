/*
 * Starts a regular re-spin as one parallel action over every engine. Engines outside the
 * switcher's re-spin mode get an empty action. The others clear their lines and start only the
 * reels that hold no sticky icon. The condition is looked up by name once, in the constructor, so
 * it must already be registered when this provider is built.
 */
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot356.Actions.ReSpins.Regular
{
    /// <summary>
    /// A regular re-spin started: each engine of the switcher's re-spin mode clears its lines and starts, all at once,
    /// the reels that no sticky icon holds (the condition "IsIconExistsOnPositionSingleRs" the machine registers).
    /// </summary>
    public class Slot356StartReSpinActionProvider : ISlotActionProvider
    {
        // The re-spins' mode of the switcher configs that name one (2 in each of them).
        private const int ReSpinSlotMode = 2;

        private readonly ICondition<int, int> _isIconExistsOnPosition;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IMultiGameConfig _gameConfig;
        private readonly ISlotSwitcherEngineConfig _switcherConfig;
        private readonly IMultiEngineReelsLinesObject _linesObject;

        public Slot356StartReSpinActionProvider(IConditionProvider conditionProvider, IMultiReelEngine multiReelEngine,
            IMultiGameConfig gameConfig, ISlotSwitcherEngineConfig switcherConfig, IMultiEngineReelsLinesObject linesObject)
        {
            // The condition takes an engine index and a reel, and reports whether that reel of
            // that engine holds a sticky icon.
            _isIconExistsOnPosition = conditionProvider.GetCondition<ICondition<int, int>>("IsIconExistsOnPositionSingleRs");
            _multiReelEngine = multiReelEngine;
            _gameConfig = gameConfig;
            _switcherConfig = switcherConfig;
            _linesObject = linesObject;
        }

        public AbstractIntervalAction GetAction()
        {
            // GetEngineAction is called once for each engine index, and the actions it returns run
            // together.
            return _multiReelEngine.ReelEngines.CreateAllEnginesParallelAction(GetEngineAction);
        }

        private AbstractIntervalAction GetEngineAction(int engineIndex)
        {
            // Engines not in mode 2 get an empty action, so they stay still while the re-spin
            // engines start.
            if (!_switcherConfig.GetModeEngineIndexes(ReSpinSlotMode).Contains(engineIndex))
                return new EmptyIntervalAction();
            // The game configs are read with the same index as ReelEngines, so the two lists must
            // be in the same engine order.
            var spinConfig = _gameConfig.GameConfigs[engineIndex].RegularSpinConfig;
            // For example, with 5 reels and sticky icons on reels 1 and 3, freeReels is [0, 2, 4].
            // If every reel holds one, the array is empty and only the lines get cleared.
            var freeReels = Enumerable.Range(0, _multiReelEngine.ReelEngines[engineIndex].ReelConfig.ReelCount)
                .Where(reel => !_isIconExistsOnPosition.IsSatisfied(engineIndex, reel))
                .ToArray();
            // The steps are built as a list with the line clear first. Then each free reel
            // accelerates to the spin speed and waits until it has accelerated, with all reels in
            // one parallel group.
            return new SlotStartActionBuilder(_multiReelEngine.ReelEngines[engineIndex], null, _linesObject.MultiLinesRenderObjects[engineIndex],
                    spinConfig, BuildType.List)
                .AddClearLines()
                .AddExactReelsStart(freeReels,
                    (reel, index) => reel.AddStartSpin(spinConfig.AccelerationDuration, spinConfig.SpinSpeed).AddWaitReelAccelerated(),
                    BuildType.Parallel)
                .Build();
        }
    }
}
