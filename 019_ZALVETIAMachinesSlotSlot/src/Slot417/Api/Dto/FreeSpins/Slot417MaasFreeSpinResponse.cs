/*
 * Shape of the freeSpin route's reply, exposing free-spin SKU data, free-spin info and personal
 * jackpot data through its three interfaces. Besides the field, wins and route, it carries
 * free-spin state, the accumulated win, SKU rewards and any re-spins won.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.PersonalJackpot;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Dto;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.FreeSpins
{
    public class Slot417MaasFreeSpinResponse : 
        IFreeSpinsSkuDataResponse, 
        IFreeSpinInfoContainableResponse,
        IPersonalJackpotResponse
    {
        public GameField GameField { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public WinInfo WinInfo { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }
        public NextRouteModel Route { get; set; }
        public Combinations Combinations { get; set; }
        public WinTypeModel WinType { get; set; }
        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }
        /// <summary>
        /// Uses the same reward list type as the spin reply, so a free spin can also report
        /// re-spins won per mode.
        /// </summary>
        public Slot417RespinsWonDto RespinsWon { get; set; }
        /// <summary>
        /// The next and finished SKU rewards use the same SkuRewardData type and are set as
        /// separate properties.
        /// </summary>
        public SkuRewardData NextSkuReward { get; set; }
        public SkuRewardData FinishedSkuReward { get; set; }
        public AwardZoneDto AwardZone { get; set; }
        public PrizePoolsDto PrizePools { get; set; }
        public PersonalJackpotDto PersonalJackpot { get; set; }
    }
}
