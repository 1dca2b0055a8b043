using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.SuperWheelMeter
{
    /// <summary>
    /// The super wheel meter's milestone: the total of the milestone its config names in the last answer (the
    /// spin's, else the start's), or the config's default where the answer carries none.
    /// </summary>
    public class Slot450MilestoneProvider
    {
        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<Slot450MaasStartGameModel> _startGameResponseProvider;
        private readonly Slot450MainConfig _config;

        public Slot450MilestoneProvider(IResponseProvider<Slot450MaasSpinModel> responseProvider,
            IResponseProvider<Slot450MaasStartGameModel> startGameResponseProvider, Slot450MainConfig config)
        {
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _config = config;
        }

        public int GetCurrentMilestoneValue()
        {
            var milestones = (_responseProvider.Current?.MilestonesModel ?? _startGameResponseProvider.Current?.MilestonesModel)?.Milestones;
            var name = _config.SuperWheelMeterConfig.MilestoneName;
            return name != null && milestones != null && milestones.TryGetValue(name, out var milestone)
                ? milestone.Total
                : _config.SuperWheelMeterConfig.MilestoneDefaultId;
        }
    }
}
