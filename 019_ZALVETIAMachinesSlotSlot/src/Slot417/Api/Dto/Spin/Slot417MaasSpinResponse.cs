/*
 * Shape of the spin route's reply, plus the small mystery icon type it shares with the re-spin and
 * start-game replies. The reply reports the field, wins and combinations, the next route, bet
 * values and balance. It also carries any free spins or re-spins won, and award zone, prize pool
 * and personal jackpot data.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.PersonalJackpot;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Dto;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;


namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin
{
    public class Slot417MaasSpinResponse : IPersonalJackpotResponse
    {
        public WinInfo WinInfo { get; set; }
        public GameField GameField { get; set; }
        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }
        public Combinations Combinations { get; set; }
        public WinTypeModel WinType { get; set; }
        public NextRouteModel Route { get; set; }
        /// <summary>
        /// Bet and AverageBet are long, matching the long SpinBet of the spin request.
        /// </summary>
        public long Bet { get; set; }
        public long AverageBet { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        public Slot417MysteryIcon MysteryIcon { get; set; }
        public Slot417RespinsWonDto RespinsWon { get; set; }
        public AwardZoneDto AwardZone { get; set; }
        public PrizePoolsDto PrizePools { get; set; }
        public PersonalJackpotDto PersonalJackpot { get; set; }
    }

    /// <summary>
    /// Holds only the id of the mystery icon.
    /// </summary>
    public class Slot417MysteryIcon
    {
        public int IconId { get; set; }
    }
}
