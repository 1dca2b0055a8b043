/*
 * Builds the start and stop animations for one side of the double re-spins grid, chosen by slot
 * id, across every row engine at once. An engine outside that side's slot mode gets an empty
 * action, so the parallel group has an entry for each engine while only that side's engines move.
 * Start and stop choose their reels through the same Free helper, so they move the same reels as
 * long as the sticky-icon condition answers alike when each action is built. The start clears the
 * lines and starts the free reels together. The stop plays the stop sound and lands the free reels
 * one by one, each on its part of the response holder's view.
 */
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Action.DoubleReSpins
{
    /// <summary>
    /// A side of the double re-spins' grid (its slot mode, the kind the re-spins' processors ask for): each of its row
    /// engines starts the reels that no sticky icon holds (the machine's "IsIconExistsOnPositionDoubleRs"), all at once.
    /// </summary>
    public class Slot409DoubleReSpinsSlotStartActionProvider : ISlotActionProvider<string>
    {
        /// <summary>
        /// The slot id both selects the mode's engine indexes and serves as ActionType: slot 2
        /// gives "2".
        /// </summary>
        private readonly int _slotId;
        private readonly ICondition<int, int> _isIconExistsOnPosition;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IMultiGameConfig _gameConfig;
        private readonly ISlotSwitcherEngineConfig _switcherConfig;
        private readonly IMultiEngineReelsLinesObject _linesObject;

        public Slot409DoubleReSpinsSlotStartActionProvider(int slotId, IConditionProvider conditionProvider, IMultiReelEngine multiReelEngine,
            IMultiGameConfig gameConfig, ISlotSwitcherEngineConfig switcherConfig, IMultiEngineReelsLinesObject linesObject)
        {
            _slotId = slotId;
            // The condition is looked up by name once, at construction, and is later asked with
            // (engine index, reel).
            _isIconExistsOnPosition = conditionProvider.GetCondition<ICondition<int, int>>("IsIconExistsOnPositionDoubleRs");
            _multiReelEngine = multiReelEngine;
            _gameConfig = gameConfig;
            _switcherConfig = switcherConfig;
            _linesObject = linesObject;
        }

        public string ActionType => _slotId.ToString();

        public AbstractIntervalAction GetAction()
        {
            // GetEngineAction is called for each engine index, and the resulting actions run in
            // parallel.
            return _multiReelEngine.ReelEngines.CreateAllEnginesParallelAction(GetEngineAction);
        }

        private AbstractIntervalAction GetEngineAction(int engineIndex)
        {
            // An engine that does not belong to this side still returns an action, an empty one,
            // so it does nothing during the start.
            if (!_switcherConfig.GetModeEngineIndexes(_slotId).Contains(engineIndex))
                return new EmptyIntervalAction();
            // Acceleration time and spin speed come from the game config at the same index as the
            // engine.
            var spinConfig = _gameConfig.GameConfigs[engineIndex].RegularSpinConfig;
            // Each free reel starts spinning and then waits until it is accelerated. All free
            // reels do this in parallel, after the engine's lines have been cleared.
            return new SlotStartActionBuilder(_multiReelEngine.ReelEngines[engineIndex], null, _linesObject.MultiLinesRenderObjects[engineIndex],
                    spinConfig, BuildType.List)
                .AddClearLines()
                .AddExactReelsStart(Slot409DoubleReSpinsReels.Free(_multiReelEngine, _isIconExistsOnPosition, engineIndex),
                    (reel, index) => reel.AddStartSpin(spinConfig.AccelerationDuration, spinConfig.SpinSpeed).AddWaitReelAccelerated(),
                    BuildType.Parallel)
                .Build();
        }
    }

    /// <summary>
    /// A side of the double re-spins' grid stopped on the answer: each of its row engines stops the reels its start
    /// spun (those no sticky icon holds), one after another, on its part of the answer's view.
    /// </summary>
    public class Slot409DoubleReSpinsSlotStopActionProvider : ISlotActionProvider<string>
    {
        private readonly int _slotId;
        private readonly ICondition<int, int> _isIconExistsOnPosition;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        private readonly ISlotSwitcherEngineConfig _switcherConfig;
        private readonly IMultiEngineResponseHolder _responseHolder;

        public Slot409DoubleReSpinsSlotStopActionProvider(int slotId, IConditionProvider conditionProvider, IMultiReelEngine multiReelEngine,
            IReelSoundModel soundModel, ISlotSwitcherEngineConfig switcherConfig, IMultiEngineResponseHolder responseHolder)
        {
            _slotId = slotId;
            _isIconExistsOnPosition = conditionProvider.GetCondition<ICondition<int, int>>("IsIconExistsOnPositionDoubleRs");
            _multiReelEngine = multiReelEngine;
            _soundModel = soundModel;
            _switcherConfig = switcherConfig;
            _responseHolder = responseHolder;
        }

        public string ActionType => _slotId.ToString();

        public AbstractIntervalAction GetAction()
        {
            // The stop mirrors the start: one action per engine, all running in parallel.
            return _multiReelEngine.ReelEngines.CreateAllEnginesParallelAction(GetEngineAction);
        }

        private AbstractIntervalAction GetEngineAction(int engineIndex)
        {
            if (!_switcherConfig.GetModeEngineIndexes(_slotId).Contains(engineIndex))
                return new EmptyIntervalAction();
            // Inside an engine the reels stop in sequence. Each reel waits for its stop before the
            // next one begins, landing on SubViewReels[engineIndex][reelIndex] from the response
            // holder, so the holder must already hold this answer's views.
            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel, BuildType.List)
                .AddReelStopSound()
                .AddMultipleReelsStopAction(Slot409DoubleReSpinsReels.Free(_multiReelEngine, _isIconExistsOnPosition, engineIndex),
                    (reel, reelIndex) => reel.AddReelStop(_responseHolder.SubViewReels[engineIndex][reelIndex]).AddWaitReelStop(),
                    BuildType.Sequence)
                .Build();
        }
    }

    internal static class Slot409DoubleReSpinsReels
    {
        /// <summary>The engine's reels that no sticky icon holds.</summary>
        public static int[] Free(IMultiReelEngine multiReelEngine, ICondition<int, int> isIconExistsOnPosition, int engineIndex)
        {
            // Takes the reels 0 to ReelCount − 1 and drops each one where the condition reports an
            // icon. With 5 reels and icons on reels 1 and 3, the result is [0, 2, 4]. The list is
            // computed afresh on every call.
            return Enumerable.Range(0, multiReelEngine.ReelEngines[engineIndex].ReelConfig.ReelCount)
                .Where(reel => !isIconExistsOnPosition.IsSatisfied(engineIndex, reel))
                .ToArray();
        }
    }
}
