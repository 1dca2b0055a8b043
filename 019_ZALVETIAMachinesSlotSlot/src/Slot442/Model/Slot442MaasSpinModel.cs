/*
 * Holds only auto-properties and no logic: values are filled from the answer and read by whichever
 * code needs them. WinAmount is what the re-spin end flow sends to the footer as its win. Several
 * property types are shared with the start-game model, among them the re-spin counter and mode,
 * the icon values, the linking feature and the sticky icon model, so restored and live re-spins
 * can be read the same way.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Model;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Model
{
    /// <summary>
    /// The model its spin, free spin and re-spin answers are read into; the spin response the
    /// machine plays is made from it.
    /// </summary>
    public class Slot442MaasSpinModel : IBaseMaasResponse, IExtraWinResponse, IUserBalanceResponse, ISpinAverageBetInfoModel
    {
        public string NextRoute { get; set; }

        public GameField GameField { get; set; }

        public List<List<int>> ViewReels { get; set; }

        /// <summary>
        /// Line is bound by an alias to ReelsEngine.BaseGame.ReelNetAPI.Line, so it is always that
        /// type.
        /// </summary>
        public List<Line> WinLines { get; set; }

        public long WinAmount { get; set; }

        public long CollapsingWinAmount { get; set; }

        public ExtraWinType WinType { get; set; }

        public long BalanceInCoins { get; set; }

        public long Bet { get; set; }

        public int CurrentFreeSpinCount { get; set; }

        public int TotalFreeSpinCount { get; set; }

        public bool IsAnyFreeSpins { get; set; }

        public int NewFreeSpinCount { get; set; }

        public long FreeSpinAccumulatedWin { get; set; }

        /// <summary>
        /// Unlike FreeSpinAccumulatedWin, which is a plain long, this uses the PierreMaas
        /// accumulated-win type.
        /// </summary>
        public PierreMaasFreeSpinAccumulatedWin ReSpinAccumulatedWin { get; set; }

        public Slot442RespinsWonDto RespinsWon { get; set; }

        public Slot442RespinsCounterDto Respins { get; set; }

        public Slot442ReSpinMode RespinMode { get; set; }

        public List<Slot442IconValueModel> IconValues { get; set; }

        /// <summary>
        /// Kept apart from IconValues, so both lists of values reach the code that reads this
        /// model.
        /// </summary>
        public List<Slot442IconValueModel> InitialIconValues { get; set; }

        /// <summary>
        /// New and previous sticky icons share the Slot355 sticky icon model.
        /// </summary>
        public Slot355StickyIconsModel NewStickyIcons { get; set; }

        public Slot355StickyIconsModel PreviousStickyIcons { get; set; }

        public Slot442MilestoneModel Milestones { get; set; }

        /// <summary>
        /// Same type as Milestones, so reset milestones can be read with the same code.
        /// </summary>
        public Slot442MilestoneModel MilestonesReset { get; set; }

        public Slot442LinkingFeatureModel LinkingFeature { get; set; }

        public Slot442CreditUpgradesModel CreditUpgrades { get; set; }

        public Slot442FeatureType RandomFeatureType { get; set; }

        /// <summary>
        /// Reuses the Slot355 view-reel replacements model.
        /// </summary>
        public Slot355ViewReelsReplacementsModel ScatteredRandomWilds { get; set; }

        public int LowToHighIconReplacementId { get; set; }

        public int DoublePaySymbolId { get; set; }

        public AverageBetInfoModel AverageBetInfo { get; set; }
    }
}
