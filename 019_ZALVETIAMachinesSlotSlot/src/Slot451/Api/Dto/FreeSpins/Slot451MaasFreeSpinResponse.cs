/*
 * Response to a free spin request, returned typed by the API client's FreeSpinAsync. It bundles
 * the reel field, balance, win and route data, free-spin state, accumulated win, respins won, SKU
 * rewards, milestones and personal jackpot into one object. It implements
 * IFreeSpinsSkuDataResponse and IFreeSpinInfoContainableResponse, so it can be passed to shared
 * code written against either interface without knowing this slot's type.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.FreeSpins
{
    public class Slot451MaasFreeSpinResponse : IFreeSpinsSkuDataResponse, IFreeSpinInfoContainableResponse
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
        /// Respins awarded by this free spin, as a list of mode id and amount pairs.
        /// </summary>
        public Slot451RespinsWonDto RespinsWon { get; set; }
        /// <summary>
        /// The same int field is also carried by the spin, start-game and mini-game responses.
        /// </summary>
        public int OrbMode { get; set; }
        public SkuRewardData NextSkuReward { get; set; }
        public SkuRewardData FinishedSkuReward { get; set; }
        public IDictionary<string, MilestoneItem> Milestones { get; set; }
        public IDictionary<string, MilestoneUpdateDto> MilestonesUpdate { get; set; }
        public PersonalJackpotDto PersonalJackpot { get; set; }
    }
}
