/*
 * GetAction finds the switcher entry whose GameMode equals the config's ReSpinMode and takes that
 * entry's EngineIndexes. It drops each index whose point location already holds a sticky icon.
 * Each remaining engine gets its own stop action, and those actions are chained in index order, so
 * one engine finishes landing before the next begins. Stop targets come from the response holder's
 * SubViewReels, looked up by the same engine index used for the engine.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.ActionProviders
{
    /// <summary>
    /// Stops a re-spin (after its start, <see cref="Slot442ReSpinSlotStartActionProvider"/>):
    /// the engines the start spun (the re-spin mode's engines with no sticky icon) land on their cells of the answer,
    /// one after another, each waited for.
    /// </summary>
    public class Slot442ReSpinSlotStopActionProvider : ISlotActionProvider
    {
        /// <summary>Between two engines' stops (invented: no config gives it).</summary>
        private const int DelayPerEngineStop = 100;

        private readonly IMultiReelEngine _multiReelEngine;
        /// <summary>
        /// Supplies SubViewReels, indexed first by engine and then by reel, as the stop targets.
        /// </summary>
        private readonly IMultiEngineResponseHolder _responseHolder;
        private readonly IReelSoundModel _soundModel;
        private readonly Slot442SwitcherConfig _switcherConfig;
        /// <summary>
        /// Used together with the helper below: the helper turns an engine index into a point, and
        /// the controller says whether a sticky icon sits there.
        /// </summary>
        private readonly IStickyIconController _stickyIconController;
        private readonly IMultiReelEngineHelper _reelEngineHelper;

        public Slot442ReSpinSlotStopActionProvider(IMultiReelEngine multiReelEngine, IMultiEngineResponseHolder responseHolder,
            IReelSoundModel soundModel, Slot442SwitcherConfig switcherConfig, IStickyIconController stickyIconController,
            IMultiReelEngineHelper reelEngineHelper)
        {
            _multiReelEngine = multiReelEngine;
            _responseHolder = responseHolder;
            _soundModel = soundModel;
            _switcherConfig = switcherConfig;
            _stickyIconController = stickyIconController;
            _reelEngineHelper = reelEngineHelper;
        }

        public AbstractIntervalAction GetAction()
        {
            // ToList runs the query once, so the Count check and the sequence both see the same
            // engines.
            var actions = GetStoppingEngines().Select(GetEngineStopAction).ToList();
            // When every re-spin engine already holds a sticky icon, there is nothing to stop, and
            // a zero-length empty action is returned instead of a sequence over an empty list.
            return actions.Count == 0 ? new EmptyIntervalAction(0) : new SequenceInterval(actions);
        }

        private IEnumerable<int> GetStoppingEngines()
        {
            // First throws InvalidOperationException when no switcher carries ReSpinMode. Example:
            // with fifteen re-spin engines and sticky icons on three of them, twelve engines are
            // stopped.
            return _switcherConfig.SlotSwitchers.First(x => x.GameMode == _switcherConfig.ReSpinMode).EngineIndexes
                .Where(engineIndex => !_stickyIconController.IsExists(_reelEngineHelper.GetReelEnginePointLocation(engineIndex)));
        }

        private AbstractIntervalAction GetEngineStopAction(int engineIndex)
        {
            // Engines are looked up by index with no range check, so each index in the switcher
            // must fall inside ReelEngines and SubViewReels.
            var engine = _multiReelEngine.ReelEngines[engineIndex];
            // Reels are stopped from 0 to ReelCount - 1 in sequence. Each reel is told to stop,
            // waits DelayPerEngineStop, then waits for that reel to come to rest. For a one-reel
            // engine, that is one stop, one delay and one wait.
            return new SlotStopActionBuilder(engine, _soundModel, BuildType.List)
                .AddReelStopSound()
                .AddMultipleReelsStopAction(Enumerable.Range(0, engine.ReelConfig.ReelCount).ToArray(), (sb, reelIndex) => sb
                    .AddReelStop(_responseHolder.SubViewReels[engineIndex][reelIndex])
                    .AddDelay(DelayPerEngineStop)
                    .AddWaitReelStop(), BuildType.Sequence)
                .Build();
        }
    }
}
