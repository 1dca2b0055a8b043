/*
 * Holds only auto-properties, read from the start-game answer. Unlike the spin model, it carries
 * only previous sticky icons, and its milestones use the restore type Slot442RestoreMilestones. It
 * also carries the bet list, the last bet, the free spins in progress and their accumulated win.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Slot.Slot.Slot355.Model;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Model
{
    /// <summary>
    /// The model its start-game answer is read into: bets, the field, the free spins and re-spins
    /// running, the icons' values, the linked icons and the sticky icons to restore.
    /// </summary>
    public class Slot442MaasStartGameModel : IUserBalanceResponse, IStartGameRoutResponse, IStartGameAverageBetInfoModel
    {
        public string NextRoute { get; set; }

        public long BalanceInCoins { get; set; }

        /// <summary>
        /// An IList, so the bet list is read through the interface rather than as a concrete List.
        /// </summary>
        public IList<long> Bets { get; set; }

        public DynamicMaxBetModel DynamicMaxBet { get; set; }

        public long LastBet { get; set; }

        public TypedBetModel BetModel { get; set; }

        public List<List<int>> ViewReels { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public int TotalFreeSpinAmount { get; set; }

        public long AccumulatedWin { get; set; }

        public Slot442RespinsCounterDto Respins { get; set; }

        public Slot442ReSpinMode RespinMode { get; set; }

        /// <summary>
        /// Same value type as the spin model's IconValues, so restored values can be read like live
        /// ones.
        /// </summary>
        public List<Slot442IconValueModel> IconValues { get; set; }

        public List<Slot442IconValueModel> InitialIconValues { get; set; }

        public Slot442LinkingFeatureModel LinkingFeature { get; set; }

        public Slot355StickyIconsModel PreviousStickyIcons { get; set; }

        /// <summary>
        /// A different type from the spin model's Slot442MilestoneModel, so restore code reads
        /// milestones through this type.
        /// </summary>
        public Slot442RestoreMilestones Milestones { get; set; }

        public AverageBetInfoModel AverageBetInfo { get; set; }
    }
}
