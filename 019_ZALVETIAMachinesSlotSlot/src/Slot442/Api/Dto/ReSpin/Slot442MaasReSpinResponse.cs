/*
 * Shape of the re-spin result that ReSpinAsync deserializes. It carries the board, wins,
 * combinations, next route, re-spin counters, sticky and linked positions, credit upgrades and
 * icon values. It also holds free-spin, accumulated-win, milestone, balance, average-bet and
 * reward data. It reuses sticky-icon types from Slot355 and an accumulated-win type from
 * PierreMaas, and it implements IFreeSpinsSkuDataResponse so code written against that interface
 * can read it.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;

public class Slot442MaasReSpinResponse : IFreeSpinsSkuDataResponse
{
    public GameField GameField { get; set; }
    public WinInfo WinInfo { get; set; }
    public NextRouteModel Route { get; set; }
    public Combinations Combinations { get; set; }
    public WinTypeModel WinType { get; set; }
    public Slot442RespinsCounterDto Respins { get; set; }
    public Slot355NewStickyIconsDto NewStickyIcons { get; set; }
    public Slot355ReplacementsDto PreviousStickyIcons { get; set; }
    public Slot442LinkingFeatureDto LinkingFeature { get; set; }
    public Slot442CreditUpgradesDto CreditUpgrades { get; set; }
    public FreeSpinsDto FreeSpins { get; set; }
    public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }
    public List<Slot442IconValueDto> IconValues { get; set; }
    public List<Slot442IconValueDto> InitialIconValues { get; set; }
    /// <summary>
    /// The progressions inside pass through the Slot442MilestoneModel setters, which clear
    /// NewMilestoneReached whenever Reward is true.
    /// </summary>
    public Slot442MilestoneModel MilestonesReset{ get; set; }
    public MaasUserStatus UserBalance { get; set; }
    public AverageBetInfoModel AverageBetInfo { get; set; }
    public SkuRewardData NextSkuReward { get; set; }
    public SkuRewardData FinishedSkuReward { get; set; }
}
