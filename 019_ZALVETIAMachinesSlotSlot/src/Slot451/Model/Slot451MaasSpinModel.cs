/*
 * Holds one parsed spin response for this slot: reels and win lines, win amounts, balance and bet,
 * free-spin counters, respin state, and jackpot and milestone data. The class implements several
 * shared response interfaces, so generic reel, win and balance components can read its fields
 * without knowing the concrete type.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Model
{
    /// <summary>
    /// The marker comments group properties by the interface they satisfy, but other properties
    /// also back interfaces from the list, such as ViewReels for IViewReelsResponse.
    /// </summary>
    public class Slot451MaasSpinModel : IBaseMaasResponse, IExtraWinResponse, IRouteResponse, IViewReelsResponse, IWinAmountResponse, IWinLinesResponse, IUserBalanceResponse, IMilestoneModelProvider
    {
        /*IBaseMaasResponse*/
        public string NextRoute { get; set; }

        public GameField GameField { get; set; }

        /// <summary>
        /// Nested lists of symbol ids; the layout is whatever the consumers of IViewReelsResponse
        /// expect.
        /// </summary>
        public List<List<int>> ViewReels { get; set; }
        public List<Line> WinLines { get; set; }
        public long WinAmount { get; set; }

        /*IExtraWinResponse*/
        public ExtraWinType WinType { get; set; }

        /*IUserBalanceResponse*/
        public long BalanceInCoins { get; set; }
        public long Bet { get; set; }
        /// <summary>
        /// Current and total counts are carried separately, while NewFreeSpinCount reports the
        /// spins added by this spin.
        /// </summary>
        public int CurrentFreeSpinCount { get; set; }
        public int TotalFreeSpinCount { get; set; }
        public bool IsAnyFreeSpins { get; set; }
        public int NewFreeSpinCount { get; set; }
        public double AverageBet { get; set; }

        public long FreeSpinAccumulatedWin { get; set; }

        /// <summary>
        /// Slot451MiniGameController reads this value first and uses the start-game value only when
        /// no spin response is current.
        /// </summary>
        public int FreeSpinsModeId { get; set; }

        public Slot451MysteryIcon MysteryIcon { get; set; }

        /// <summary>
        /// Only the spin response carries RespinsWon; the respin counter below also appears in the
        /// start-game model.
        /// </summary>
        public Slot451RespinsWonDto RespinsWon { get; set; }
        public Slot451RespinsCounterDto Respins { get; set; }

        /// <summary>
        /// Reuses the accumulated win type from Slot332 for respin totals.
        /// </summary>
        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }

        /// <summary>
        /// Social jackpot data reuses the Slot379 DTO.
        /// </summary>
        public Slot379SocialJackpotDto SocialJackpot { get; set; }
        public long CollapsingWinAmount { get; set; }
        public IList<IconIndex> JackpotIcons { get; set; }
        /// <summary>
        /// The milestone model and its update travel together to satisfy IMilestoneModelProvider.
        /// </summary>
        public MilestonesModel MilestonesModel { get; set; }
        public MilestonesUpdateModel MilestonesUpdateModel { get; set; }
        public PersonalJackpotModel PersonalJackpot { get; set; }
    }
}
