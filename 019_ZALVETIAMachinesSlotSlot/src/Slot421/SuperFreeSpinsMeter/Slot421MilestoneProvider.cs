/*
 * Supplies the super free spins milestone data for Slot421. The latest spin response's milestones
 * are preferred, with the start-game response as the fallback. GetCurrentMilestoneValue reads the
 * entry stored under the configured key and returns its Total, or the configured default when that
 * key is absent.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.SuperFreeSpinsMeter
{
    public class Slot421MilestoneProvider
    {
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameResponseProvider;
        private readonly Slot421SuperFreeSpinMeterConfig _config;

        /// <summary>
        /// The `?.` and `??` chain falls back to start-game milestones both when there is no spin
        /// response yet and when the spin response has a null MilestonesModel.
        /// </summary>
        public MilestonesModel CurrentMilestone => _responseProvider.Current?.MilestonesModel ?? _startGameResponseProvider.Current.MilestonesModel;

        public Slot421MilestoneProvider(IResponseProvider<Slot421MaasSpinModel> responseProvider, IResponseProvider<Slot421MaasStartGameModel> startGameResponseProvider,
            Slot421SuperFreeSpinMeterConfig config)
        {
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _config = config;
        }

        public int GetCurrentMilestoneValue()
        {
            // A missing key returns MilestoneDefault rather than failing, so a response without
            // this meter reads as the meter's resting value.
            if (!CurrentMilestone.Milestones.TryGetValue(_config.Key, out var milestoneItem))
            {
                return _config.MilestoneDefault;
            }

            return milestoneItem.Total;
        }
    }
}
