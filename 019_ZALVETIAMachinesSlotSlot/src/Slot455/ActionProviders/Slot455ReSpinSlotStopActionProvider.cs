/*
 * Builds the stop action for a re-spin across all reel engines, as the counterpart of the re-spin
 * start action. Engines outside the re-spin mode's index list get an empty action. Each engine in
 * that list plays the reel stop sound, then stops its reels one after another. Each reel lands on
 * its result from the response holder's SubViewReels, followed by a DelayPerReelStop pause and a
 * wait for the reel to stop. The same DelayPerReelStop value is also the delay MultiEngineUtils
 * places between engines.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.ActionProviders
{
    public class Slot455ReSpinSlotStopActionProvider : ISlotActionProvider
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IMultiEngineResponseHolder _responseHolder;
        private readonly IReelSoundModel _soundModel;
        private readonly Slot455ReSpinsConfig _reSpinsConfig;
        private readonly Slot455SwitcherConfig _switcherConfig;


        public Slot455ReSpinSlotStopActionProvider(IMultiReelEngine multiReelEngine,
            IMultiEngineResponseHolder responseHolder,
            IReelSoundModel soundModel,
            Slot455ReSpinsConfig reSpinsConfig,
            Slot455SwitcherConfig switcherConfig)
        {
            _multiReelEngine = multiReelEngine;
            _responseHolder = responseHolder;
            _soundModel = soundModel;
            _reSpinsConfig = reSpinsConfig;
            _switcherConfig = switcherConfig;
        }

        public AbstractIntervalAction GetAction()
        {
            return MultiEngineUtils.CreateAllEnginesParallelActionWithDelay(_multiReelEngine.ReelEngines,
                GetSlotStopAction,
                _reSpinsConfig.DelayPerReelStop);
        }


        private AbstractIntervalAction GetSlotStopAction(int engineIndex)
        {
            // Uses the same mode lookup as the re-spin start action, so the engines that are
            // stopped are exactly the ones that were started.
            if (!_switcherConfig.GetModeEngineIndexes(_switcherConfig.ReSpinMode).Contains(engineIndex))
            {
                return new Evtero.Actions.Interval.EmptyIntervalAction();
            }

            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex],
                    _soundModel,
                    BuildType.List)
                .AddReelStopSound()
                .AddMultipleReelsStopAction(GetStopReels(engineIndex), (sb, reelIndex) =>
                {
                    sb
                        .AddReelStop(_responseHolder.SubViewReels[engineIndex][reelIndex])
                        .AddDelay(_reSpinsConfig.DelayPerReelStop)
                        .AddWaitReelStop();
                },BuildType.Sequence)
                .Build();
        }

        /// <summary>
        /// Lists reel indexes 0 to ReelCount - 1 of the engine, and gives an empty array for zero
        /// reels.
        /// </summary>
        private int[] GetStopReels(int engineIndex)
        {
            var stopingReels = new List<int>();
            for (int i = 0; i < _multiReelEngine.ReelEngines[engineIndex].ReelConfig.ReelCount; i++)
            {
                stopingReels.Add(i);
            }

            return stopingReels.ToArray();
        }
    }
}
