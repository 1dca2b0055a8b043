/*
 * Holds the parsed start-game response: balance, the bet ladder and last bet, reels, paytable,
 * free-spin and respin state to resume, jackpot and prize pool data, the wheel configuration and
 * milestone data. It implements the shared start-game, balance, reels, route, jackpot and
 * milestone interfaces so common components can read it. Slot451MiniGameController falls back to
 * this model's FreeSpinsModeId when no spin response is current.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Model.PersonalJackpot;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Model
{
    public class Slot451MaasStartGameModel : IUserBalanceResponse, IViewReelsResponse, ICommunalJackpotBonusProvider, IStartGameRoutResponse, IRouteResponse, IPersonalJackpotStartGameModelResponse, IStartMilestoneModelProvider, IMilestoneModelProvider
    {
        /// <summary>
        /// The route the client follows after start-game, exposed through IRouteResponse and
        /// IStartGameRoutResponse.
        /// </summary>
        public string NextRoute { get; set; }

        /*IUserBalanceResponse*/
        public long BalanceInCoins { get; set; }
        public double AverageBet { get; set; }
        public bool IsAnyFreeSpins { get; set; }

        /// <summary>
        /// Bets is the full ladder, EligibleBets the subset allowed, and LastBet the bet to
        /// restore.
        /// </summary>
        public IList<long> Bets { get; set; }
        public DynamicMaxBetModel DynamicMaxBet { get; set; }
        public long LastBet { get; set; }
        public IList<long> EligibleBets { get; set; }
        public List<List<int>> ViewReels { get; set; }
        public long AccumulatedWin { get; set; }
        public List<Slot451PaytableItem> PayTable { get; set; }
        public int TotalFreeSpinAmount { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }

        /// <summary>
        /// Used by the mini-game controller only while no spin response is current.
        /// </summary>
        public int FreeSpinsModeId { get; set; }

        public Slot451MysteryIcon MysteryIcon { get; set; }

        public Slot451RespinsCounterDto Respins { get; set; }

        /// <summary>
        /// Sticky icons to restore use the Slot355 model type.
        /// </summary>
        public Slot355StickyIconsModel RestoredStickyIcons { get; set; }

        /// <summary>
        /// KeyValuePair does not override equality, so keys compare both ints by value through
        /// default struct equality; a key built as new KeyValuePair&lt;int, int&gt;(2, 3) finds an
        /// entry stored under (2, 3) but not one stored under (3, 2).
        /// </summary>
        public Dictionary<KeyValuePair<int, int>, int> ReSpinStickyIconReplacements { get; set; }

        /// <summary>
        /// Jackpot values and prize pools are kept as separate models.
        /// </summary>
        public MaasJackpots Jackpots { get; set; }
        public PrizePoolsModel PrizePools { get; set; }

        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }

        /// <summary>
        /// Carries the wheel entries; the wrapper exposes them through a public field, not a
        /// property.
        /// </summary>
        public Slot451WheelJackpotModel WheelConfiguration { get; set; }

        public CommunalJackpotsBonusModel CommunalJackpotsBonusModel { get; set; }

        public MilestonesModel MilestonesModel { get; set; }

        public MilestonesUpdateModel MilestonesUpdateModel { get; set; }

        /// <summary>
        /// Only the start-game model carries milestone configuration, which backs
        /// IStartMilestoneModelProvider.
        /// </summary>
        public MilestonesConfigurationModel MilestonesConfigurationModel { get; set; }
    }
}
