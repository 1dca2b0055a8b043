using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo
{
    /// <summary>
    /// Shows the average bet the server told in the footer's bet: as free
    /// spins that a spin with the average bet's info began are applied, and as the slot is initialized on a start that tells one.
    /// </summary>
    public class AverageBetInfoLogicComponent : SlotComponent
    {
        private readonly MaasAverageBetManager _betManager;
        private readonly IResponseProvider<IStartGameAverageBetInfoModel> _startProvider;

        public AverageBetInfoLogicComponent(MaasAverageBetManager betManager,
            IResponseProvider<IStartGameAverageBetInfoModel> startProvider = null)
        {
            _betManager = betManager;
            _startProvider = startProvider;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (_startProvider?.Current?.AverageBetInfo?.AverageBet > 0)
                ApplyAverageBet();
        }

        /// <summary>The footer's bet is the average bet, where the server told one.</summary>
        public void ApplyAverageBet()
        {
            var averageBet = (long)_betManager.AverageBet;
            if (averageBet > 0)
                MachineEnvironment.Footer?.SetBet(averageBet);
        }

        /// <summary>The footer's bet is the player's bet again.</summary>
        public void ClearAverageBet()
        {
            MachineEnvironment.Footer?.SetBet(((Machines.Managers.GameFeatureManager)_betManager).FeatureValue);
        }
    }
}
