/*
 * Shape of the reSpin route's reply, implementing the free-spin SKU and personal jackpot response
 * interfaces. Unlike the spin reply, it reports re-spin counters rather than re-spins won. It is
 * the only reply here that carries award zone checkpoints.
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
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin;


namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin
{
    public class Slot417MaasReSpinResponse :  IFreeSpinsSkuDataResponse, IPersonalJackpotResponse
    {
        public GameField GameField { get; set; }
        public WinInfo WinInfo { get; set; }
        public NextRouteModel Route { get; set; }
        public Combinations Combinations { get; set; }
        public WinTypeModel WinType { get; set; }
        public Slot417RespinsCounterDto Respins { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        /// <summary>
        /// The two accumulated wins have different types: ReSpinAccumulatedWin uses the Slot332
        /// type and AccumulatedWin uses the PierreMaas free-spin type, so each is mapped and read
        /// on its own.
        /// </summary>
        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }
        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public SkuRewardData NextSkuReward { get; set; }
        public SkuRewardData FinishedSkuReward { get; set; }
        public AwardZoneDto AwardZone { get; set; }
        public AwardZoneCheckpointsDto AwardZoneCheckpoints { get; set; }
        public PrizePoolsDto PrizePools { get; set; }
        public PersonalJackpotDto PersonalJackpot { get; set; }
        /// <summary>
        /// This is the same mystery icon type used by the spin and start-game replies.
        /// </summary>
        public Slot417MysteryIcon MysteryIcon { get; set; }
    }
}
