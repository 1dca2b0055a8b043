using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Api.Dto
{
    /// <summary>The start's answer: the field shown (row by row), the player's balance, the bets and the next route.</summary>
    public class Slot408MaasStartGameResponse
    {
        public GameField GameField { get; set; }

        public MaasUserStatus UserBalance { get; set; }

        public MaasBetDto Bets { get; set; }

        public NextRouteModel Route { get; set; }
    }

    /// <summary>A spin's or a free spin's answer: its field (row by row), its paying combinations, its win and the next route.</summary>
    public class Slot408MaasSpinResponse
    {
        public GameField GameField { get; set; }

        public Combinations Combinations { get; set; }

        public WinInfo WinInfo { get; set; }

        public WinTypeModel WinType { get; set; }

        public long Bet { get; set; }

        public NextRouteModel Route { get; set; }
    }

    /// <summary>A spin's body: the bet (its token is sent) and the request's guid.</summary>
    public class Slot408SpinRequestDto : IGuidRequestDto
    {
        public long SpinBet { get; set; }

        public string RequestGuid { get; set; }
    }
}
