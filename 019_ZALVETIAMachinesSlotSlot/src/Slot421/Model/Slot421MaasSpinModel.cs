/*
 * The spin response for this slot, a plain set of properties that fulfil the shared spin-response
 * interfaces, plus slot-specific free-spin, wheel, belt, nudge and jackpot data. The scatter
 * controller reads ViewReels to find scatter icons and reads FreeSpinAccumulatedWin from the
 * previous response as the footer's starting total.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model.Nudge;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Models;
using ReelsEngine;
using Slots.Common.API.Model.Machine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Model
{
    public class Slot421MaasSpinModel : IBaseMaasResponse, IExtraWinResponse, IRouteResponse, IViewReelsResponse,
        IWinAmountResponse, IWinLinesResponse, IUserBalanceResponse
    {
        public string NextRoute { get; set; }
        public GameField GameField { get; set; }
        /// <summary>
        /// A grid of icon ids as nested lists; scatters are located by searching it for the scatter
        /// icon id.
        /// </summary>
        public List<List<int>> ViewReels { get; set; }
        /// <summary>
        /// Line here is the ReelsEngine type, taken through the alias above.
        /// </summary>
        public List<Line> WinLines { get; set; }
        public long WinAmount { get; set; }
        public ExtraWinType WinType { get; set; }
        public long BalanceInCoins { get; set; }
        public long Bet { get; set; }
        /// <summary>
        /// Free-spin counters and the flag for whether any free spins are active come with each
        /// spin.
        /// </summary>
        public int CurrentFreeSpinCount { get; set; }
        public int TotalFreeSpinCount { get; set; }
        public bool IsAnyFreeSpins { get; set; }

        public Slot421FreeSpinModeEnum FreeSpinMode { get; set; }
        public int NewFreeSpinCount { get; set; }
        public long AverageBet { get; set; }
        /// <summary>
        /// The win accumulated over free spins so far, which becomes the base for the next spin's
        /// scatter coin total.
        /// </summary>
        public long FreeSpinAccumulatedWin { get; set; }
        public Slot421WheelModel Wheel { get; set; }
        public Slot421WheelDto PlayedWheel { get; set; }
        public long WheelAccumulatedWin { get; set; }
        public Slot421BgBeltsByBet BgBeltsByBet { get; set; }
        /// <summary>
        /// Base-game and free-spin belts share the same per-bet type.
        /// </summary>
        public Slot421BgBeltsByBet FsBeltsByBet { get; set; }
        /// <summary>
        /// Belt prize entries awarded on this spin.
        /// </summary>
        public List<Slot421PrizeModel> BeltAwards { get; set; }
        /// <summary>
        /// Null-safety is not enforced here; consumers must handle a spin without a nudge.
        /// </summary>
        public Slot421ReelToNudgeModel ReelToNudge { get; set; }
        public Slot421SocialJackpot SocialJackpot { get; set; }
        public MilestonesModel MilestonesModel { get; set; }
        public SkuRewardData NextSkuReward { get; set; }
    }
}
