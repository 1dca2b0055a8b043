/*
 * Holds one spin, free spin or re-spin answer as plain settable properties with no logic of its
 * own. The shown controllers read it through its response provider as the current answer. When
 * that current answer is null, they fall back to the start-game model.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Model;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Model;
using ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model.BoostFeature;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Model
{
    /// <summary>
    /// The model its spin, free spin and re-spin answers are read into; the spin response the machine plays is made
    /// from it.
    /// </summary>
    public class Slot424MaasSpinModel : IBaseMaasResponse, IExtraWinResponse, IUserBalanceResponse, IMilestoneModelProvider
    {
        public string NextRoute { get; set; }

        public GameField GameField { get; set; }

        /// <summary>
        /// Indexed reel first, then line: the sticky icons controller reads the icon of the cell at
        /// X reel, Y line as ViewReels[X][Y].
        /// </summary>
        public List<List<int>> ViewReels { get; set; }

        public List<Line> WinLines { get; set; }

        public long WinAmount { get; set; }

        public long CollapsingWinAmount { get; set; }

        public ExtraWinType WinType { get; set; }

        public long BalanceInCoins { get; set; }

        public long AverageBet { get; set; }

        public long Bet { get; set; }

        public int CurrentFreeSpinCount { get; set; }

        public int TotalFreeSpinCount { get; set; }

        public bool IsAnyFreeSpins { get; set; }

        public int NewFreeSpinCount { get; set; }

        public long FreeSpinAccumulatedWin { get; set; }

        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }

        public Slot424RespinsWonDto RespinsWon { get; set; }

        public Slot424RespinsCounterDto Respins { get; set; }

        public int ReSpinCount { get; set; }

        public int ReSpinTotalAmount { get; set; }

        public Slot355StickyIconsModel NewStickyIcons { get; set; }

        public Slot424MysteryIcon MysteryIcon { get; set; }

        public Slot379SocialJackpotDto SocialJackpot { get; set; }

        /// <summary>
        /// The instant win processor adds this to the footer's win, rather than setting it, after
        /// the instant win bowl's win plays.
        /// </summary>
        public long InstantWin { get; set; }

        /// <summary>
        /// A null model or a null item list means no multipliers are set for the spin.
        /// </summary>
        public Slot424BoostFeatureModel BoostFeatureModel { get; set; }

        /// <summary>
        /// The ways count is the product of IconsCountByReelPosition's values, so reels with 2, 3
        /// and 4 icons give 24. Null or empty gives 0. The result is cached until the ways provider
        /// is reset.
        /// </summary>
        public WaysCountInfoModel WaysCountInfoModel { get; set; }

        public MilestonesModel MilestonesModel { get; set; }

        public MilestonesUpdateModel MilestonesUpdateModel { get; set; }
    }
}
