/*
 * Holds the free-spin response: the game field, user balance, win info, free-spin state, next
 * route, and the payloads of each Slot442 feature, including re-spins won, the random feature,
 * symbol replacements, sticky icons, icon values, linking and SKU rewards. It implements the
 * free-spins SKU and free-spin-info response interfaces, so shared code can read those parts. All
 * members are plain auto-properties with no defaults.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.RandomFeatures;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.FreeSpins
{
    /// <summary>
    /// Any member not set stays null, including both icon-value lists, so readers must handle null
    /// rather than expect empty collections.
    /// </summary>
    public class Slot442MaasFreeSpinResponse : IFreeSpinsSkuDataResponse, IFreeSpinInfoContainableResponse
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
        public Slot442RespinsWonDto RespinsWon { get; set; }
        public Slot442RandomFeatureDto RandomFeature { get; set; }
        public Slot442WildsReplacementDto WildsReplacement { get; set; }
        public Slot442LowToHighIconReplacementDto LowToHighIconReplacement { get; set; }
        public Slot442DoublePaySymbolDto DoublePaySymbol { get; set; }
        public Slot442MilestoneModel MilestonesUpdate { get; set; }
        public Slot355NewStickyIconsDto NewStickyIcons { get; set; }
        public List<Slot442IconValueDto> IconValues { get; set; }
        public List<Slot442IconValueDto> InitialIconValues { get; set; }
        public Slot442LinkingFeatureDto LinkingFeature { get; set; }
        public SkuRewardData NextSkuReward { get; set; }
        public SkuRewardData FinishedSkuReward { get; set; }
    }
}
