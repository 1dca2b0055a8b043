/*
 * Shape of the base spin result that SpinAsync deserializes. It carries the board, wins,
 * combinations, next route, bet, balance and free-spin data. It also carries the re-spins won, the
 * random feature id and the wilds, low-to-high and double-pay payloads. Milestone updates, sticky
 * icons, icon values and linking positions complete it. Each random-feature payload is a separate
 * object alongside the feature id.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.RandomFeatures;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;


public class Slot442MaasSpinResponse
{
    public WinInfo WinInfo { get; set; }
    public GameField GameField { get; set; }
    public PierreMaasFreeSpinWon FreeSpinWon { get; set; }
    public Combinations Combinations { get; set; }
    public WinTypeModel WinType { get; set; }
    public NextRouteModel Route { get; set; }
    public long Bet { get; set; }
    public MaasUserStatus UserBalance { get; set; }
    public FreeSpinsDto FreeSpins { get; set; }
    public Slot442RespinsWonDto RespinsWon { get; set; }
    public Slot442RandomFeatureDto RandomFeature { get; set; }
    public Slot442WildsReplacementDto WildsReplacement { get; set; }
    public Slot442LowToHighIconReplacementDto LowToHighIconReplacement { get; set; }
    public Slot442DoublePaySymbolDto DoublePaySymbol { get; set; }
    /// <summary>
    /// These progressions go through the Slot442MilestoneModel setters, which stamp bowl colors and
    /// clear NewMilestoneReached when Reward is true.
    /// </summary>
    public Slot442MilestoneModel MilestonesUpdate { get; set; }
    public Slot355NewStickyIconsDto NewStickyIcons { get; set; }
    public List<Slot442IconValueDto> IconValues { get; set; }
    public List<Slot442IconValueDto> InitialIconValues { get; set; }
    public Slot442LinkingFeatureDto LinkingFeature { get; set; }
}
