/*
 * Plain settable properties filled from the start-game answer. The wheel prize collector and the
 * super wheel milestone provider read its values only as a fallback, when the spin response
 * provider has no usable current answer.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model
{
    /// <summary>
    /// The model its start-game answer is read into: bets, the field, the scatters' prizes, the free spins running,
    /// jackpots, frames, the wheel to restore and milestones. The wheel's accumulated win is read on its bonus's
    /// recovery; no answer sets it.
    /// </summary>
    public class Slot450MaasStartGameModel : IUserBalanceResponse, ICommunalJackpotBonusProvider, IStartGameRoutResponse
    {
        public string NextRoute { get; set; }

        public long BalanceInCoins { get; set; }

        public IList<long> Bets { get; set; }

        public DynamicMaxBetModel DynamicMaxBet { get; set; }

        public long LastBet { get; set; }

        public TypedBetModel BetModel { get; set; }

        public List<List<int>> ViewReels { get; set; }

        public List<Slot450PaytableItem> PayTable { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public int TotalFreeSpinAmount { get; set; }

        public long AccumulatedWin { get; set; }

        /// <summary>
        /// Seeds the wheel win only while there is no spin answer at all. If this stays unset, the
        /// collector passes 0 on; e.g. resuming with 1500 here sends 1500 to the footer.
        /// </summary>
        public long WheelAccumulatedWin { get; set; }

        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }

        public Slot336MaasJackpots Jackpots { get; set; }

        public CommunalJackpotsBonusModel CommunalJackpotsBonusModel { get; set; }

        public List<Slot450FramesByBetInfoModel> FramesByBet { get; set; }

        public Slot450FramesFreeSpinsModel FramesFreeSpins { get; set; }

        public Slot450WheelModel Wheel { get; set; }

        /// <summary>
        /// Used by the milestone provider when the spin answer is absent or carries no milestones.
        /// Its Milestones dictionary is looked up by the config's milestone name, and the config's
        /// default is returned when that name is missing.
        /// </summary>
        public MilestonesModel MilestonesModel { get; set; }

        public MilestonesConfigurationModel MilestonesConfigurationModel { get; set; }

        public long AverageBet { get; set; }
    }
}
