/*
 * Builds the stop of the regular re-spins across all row engines in parallel. Only the engines of
 * the switcher config's re-spin mode act; the rest get an empty action. In each of those engines,
 * the reels with no sticky icon (checked by the condition named "IsIconExistsOnPositionSingleRs")
 * stop one after another, each on its slice of the response holder's sub view.
 */
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Action.ReSpins
{
    /// <summary>
    /// The regular re-spins' grid stopped on the answer: each of its row engines (the switcher's re-spin mode) stops
    /// the reels that no sticky icon holds (the machine's "IsIconExistsOnPositionSingleRs"), one after another, on
    /// its part of the answer's view.
    /// </summary>
    public class Slot409ReSpinsSlotStopActionProvider : ISlotActionProvider
    {
        private readonly IReelSoundModel _soundModel;
        private readonly ICondition<int, int> _isIconExistsOnPosition;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly IMultiEngineResponseHolder _responseHolder;

        public Slot409ReSpinsSlotStopActionProvider(IReelSoundModel soundModel, IConditionProvider conditionProvider,
            IMultiReelEngine multiReelEngine, Slot409SwitcherConfig switcherConfig, IMultiEngineResponseHolder responseHolder)
        {
            _soundModel = soundModel;
            // The condition is fetched once, here, and is later asked with (engine index, reel).
            _isIconExistsOnPosition = conditionProvider.GetCondition<ICondition<int, int>>("IsIconExistsOnPositionSingleRs");
            _multiReelEngine = multiReelEngine;
            _switcherConfig = switcherConfig;
            _responseHolder = responseHolder;
        }

        public AbstractIntervalAction GetAction()
        {
            return _multiReelEngine.ReelEngines.CreateAllEnginesParallelAction(GetEngineAction);
        }

        private AbstractIntervalAction GetEngineAction(int engineIndex)
        {
            // GetModeEngineIndexes is reached through the ISlotSwitcherEngineConfig interface,
            // with RespinSlotMode as the mode.
            if (!((ISlotSwitcherEngineConfig)_switcherConfig).GetModeEngineIndexes(_switcherConfig.RespinSlotMode).Contains(engineIndex))
                return new EmptyIntervalAction();
            // With ReelCount 5 and sticky icons on reels 0 and 4, the free reels are [1, 2, 3]. If
            // every reel holds an icon, the array is empty.
            var freeReels = Enumerable.Range(0, _multiReelEngine.ReelEngines[engineIndex].ReelConfig.ReelCount)
                .Where(reel => !_isIconExistsOnPosition.IsSatisfied(engineIndex, reel))
                .ToArray();
            // Each free reel plays its stop, then waits for it, before the next reel begins. The
            // stop data comes from SubViewReels[engineIndex][reelIndex].
            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel, BuildType.List)
                .AddReelStopSound()
                .AddMultipleReelsStopAction(freeReels,
                    (reel, reelIndex) => reel.AddReelStop(_responseHolder.SubViewReels[engineIndex][reelIndex]).AddWaitReelStop(),
                    BuildType.Sequence)
                .Build();
        }
    }
}
