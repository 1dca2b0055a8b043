using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto
{
    /// <summary>The start's answer: the field, the next route, bets, the player, free spins running, jackpots and the social jackpots' bonus.</summary>
    public class Slot369MaasStartGameResponse
    {
        public GameField GameField { get; set; }

        public NextRouteModel Route { get; set; }

        public MaasBetDto Bets { get; set; }

        public MaasUserStatus UserStatus { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }

        public Slot336MaasJackpots Jackpots { get; set; }

        public CommunalJackpotsBonusMessage SocialJackpotBonus { get; set; }
    }
}
