using Slots.Common;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.AverageBet;
using ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo;

namespace ZALVETIA.Machines.Shared.Managers
{
    /// <summary>
    /// A MAAS machine's bet manager (the machine's id from its slot id storage): the player's chosen bet as the
    /// plain manager's, and, to the machine's parts that take this manager, the bet their feature's values
    /// scale by: the average bet the machine's server last told (its average bet provider where the machine
    /// registers one, else its spin's average bet info, else its start's), else the chosen bet.
    /// </summary>
    public class MaasAverageBetManager : GameFeatureManager
    {
        private readonly IAverageBetDataProvider _averageBetDataProvider;
        private readonly IResponseProvider<ISpinAverageBetInfoModel> _spinProvider;
        private readonly IResponseProvider<IStartGameAverageBetInfoModel> _startProvider;

        public MaasAverageBetManager(ICurrentSlotIdStorage slotIdStorage, GameSession gameSession, IEventAggregator eventAggregator,
            IAverageBetDataProvider averageBetDataProvider = null,
            IResponseProvider<ISpinAverageBetInfoModel> spinProvider = null,
            IResponseProvider<IStartGameAverageBetInfoModel> startProvider = null)
            : base(slotIdStorage.CurrentSlotId, gameSession, eventAggregator)
        {
            _averageBetDataProvider = averageBetDataProvider;
            _spinProvider = spinProvider;
            _startProvider = startProvider;
        }

        public double AverageBet => _averageBetDataProvider?.GetAverageBet()
            ?? _spinProvider?.Current?.AverageBetInfo?.AverageBet
            ?? _startProvider?.Current?.AverageBetInfo?.AverageBet
            ?? 0;

        public new int FeatureValue => AverageBet > 0 ? (int)AverageBet : base.FeatureValue;
    }
}
