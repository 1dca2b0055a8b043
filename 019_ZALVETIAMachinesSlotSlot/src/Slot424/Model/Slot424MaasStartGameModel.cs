/*
 * Holds the start-game answer as plain settable properties with no logic. The shown controllers
 * read it only while the spin response provider has no current answer. Its field, boost
 * multipliers and ways count are therefore used until the first spin answer exists.
 */
using System.Collections.Generic;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Model;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot355.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model.BoostFeature;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Model
{
    /// <summary>
    /// The model its start-game answer is read into: bets, the field, the scatters' pay table, the free spins and
    /// re-spins running, the jackpots, ways, milestones, boost feature and the sticky icons to restore.
    /// </summary>
    public class Slot424MaasStartGameModel : IUserBalanceResponse, IStartGameRoutResponse, ICommunalJackpotBonusProvider,
        IStartMilestoneModelProvider
    {
        public string NextRoute { get; set; }

        public long BalanceInCoins { get; set; }

        public IList<long> Bets { get; set; }

        public DynamicMaxBetModel DynamicMaxBet { get; set; }

        public long LastBet { get; set; }

        public int BetMultiplier { get; set; }

        /// <summary>
        /// Laid out line first: the sticky icons controller copies and transposes it, then indexes
        /// it [reel][line] as it does the spin's ViewReels.
        /// </summary>
        public List<List<int>> ViewReels { get; set; }

        public List<PaytableItem> PayTable { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public int TotalFreeSpinAmount { get; set; }

        public long AccumulatedWin { get; set; }

        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }

        public Slot424MysteryIcon MysteryIcon { get; set; }

        public Slot424RespinsCounterDto Respins { get; set; }

        public int ReSpinCount { get; set; }

        public int ReSpinTotalAmount { get; set; }

        public Slot336MaasJackpots Jackpots { get; set; }

        public CommunalJackpotsBonusModel CommunalJackpotsBonusModel { get; set; }

        /// <summary>
        /// Used for the ways count only when the spin answer is null or has no ways info. Its
        /// per-reel counts are multiplied the same way, and null or empty gives 0.
        /// </summary>
        public WaysCountInfoModel WaysCountInfoModel { get; set; }

        public MilestonesModel MilestonesModel { get; set; }

        public MilestonesConfigurationModel MilestonesConfigurationModel { get; set; }

        public Slot355StickyIconsModel RestoredStickyIcons { get; set; }

        /// <summary>
        /// Read for multipliers only when no spin answer exists; a null model sets none.
        /// </summary>
        public Slot424BoostFeatureModel BoostFeatureModel { get; set; }
    }
}
