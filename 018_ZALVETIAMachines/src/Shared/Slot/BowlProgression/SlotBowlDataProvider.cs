using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneUpdate;

namespace ZALVETIA.Machines.Shared.Slot.BowlProgression
{
    /// <summary>
    /// The bowls' milestones (a bowl's milestone is keyed by its name): their states as the last route told
    /// them (the start's before any spin), the last route's updates, and the state a bowl's total reaches on
    /// the start's milestone steps.
    /// </summary>
    public class SlotBowlDataProvider
    {
        private readonly IResponseProvider<IMilestoneModelProvider> _spinProvider;
        private readonly IResponseProvider<IStartMilestoneModelProvider> _startProvider;

        public SlotBowlDataProvider(IResponseProvider<IMilestoneModelProvider> spinProvider,
            IResponseProvider<IStartMilestoneModelProvider> startProvider)
        {
            _spinProvider = spinProvider;
            _startProvider = startProvider;
        }

        private MilestonesModel CurrentMilestones => _spinProvider.Current?.MilestonesModel ?? _startProvider.Current?.MilestonesModel;

        /// <summary>The last route's milestones' updates by their key (none before a spin).</summary>
        public IDictionary<string, MilestoneUpdateModel> GetMilestonesForUpdate()
        {
            return _spinProvider.Current?.MilestonesUpdateModel?.MilestonesUpdate ?? new Dictionary<string, MilestoneUpdateModel>();
        }

        public MilestoneUpdateModel GetCurrentMilestoneUpdateItemModel(string key)
        {
            return GetMilestonesForUpdate().TryGetValue(key, out var update) ? update : null;
        }

        public MilestoneModel GetCurrentMilestoneStateItemModel(string key)
        {
            var milestones = CurrentMilestones?.Milestones;
            return milestones != null && milestones.TryGetValue(key, out var milestone) ? milestone : null;
        }

        /// <summary>Whether the last route moved the milestone on.</summary>
        public bool ShouldUpdateProgress(string key)
        {
            return GetCurrentMilestoneUpdateItemModel(key)?.Added > 0;
        }

        /// <summary>How many of the milestone's steps its total reached.</summary>
        public int GetMilestoneState(string key)
        {
            var total = GetCurrentMilestoneStateItemModel(key)?.Total ?? 0;
            var steps = _startProvider.Current?.MilestonesConfigurationModel?.MilestonesConfiguration;
            return steps != null && steps.TryGetValue(key, out var thresholds) ? thresholds.Count(t => total >= t) : 0;
        }

        /// <summary>The milestone starts over (as the server's does once its feature ended).</summary>
        public void ResetMilestonesModel(string key)
        {
            var milestones = CurrentMilestones?.Milestones;
            if (milestones != null)
            {
                milestones[key] = new MilestoneModel();
            }
        }
    }
}
