/*
 * Holds one spin, free spin or re-spin answer as plain settable properties. One class stands
 * behind several narrow response interfaces, so each consumer reads only the slice it needs. The
 * framework fields (route, view reels, win lines, win amount, extra win type and balance) back
 * those interfaces, and the rest carry the machine's own free spin, re-spin, counter, bowl,
 * mystery icon, chest, multiplier and social jackpot data. No property has an initialiser, so
 * every list and nested model stays null until the answer's reader sets it.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.MysteryIconReplacement;
using ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Multiplier;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Model
{
    /// <summary>
    /// The model its spin, free spin and re-spin answers are read into; the spin response the
    /// machine plays is made from it.
    /// </summary>
    public class Slot409MaasSpinModel : IRouteResponse, IViewReelsResponse, IWinAmountResponse, IWinLinesResponse,
        IExtraWinResponse, IUserBalanceResponse, ISlot409ReSpinsCountersHolder
    {
        public string NextRoute { get; set; }

        public List<List<int>> ViewReels { get; set; }

        /// <summary>
        /// Line is the reels engine's ReelNetAPI Line, picked by the using alias above rather than
        /// any other Line type in the imported namespaces.
        /// </summary>
        public List<Line> WinLines { get; set; }

        public long WinAmount { get; set; }

        public ExtraWinType WinType { get; set; }

        public long BalanceInCoins { get; set; }

        public long Bet { get; set; }

        public long AverageBet { get; set; }

        public int CurrentFreeSpinCount { get; set; }

        public int TotalFreeSpinCount { get; set; }

        public bool IsAnyFreeSpins { get; set; }

        public int NewFreeSpinCount { get; set; }

        public long FreeSpinAccumulatedWin { get; set; }

        public long CollectedWinSum { get; set; }

        /// <summary>
        /// The win the re-spins and free spins gathered: the collected sum and the accumulated win.
        /// </summary>
        public long ReSpinsFreeSpinsWinAmount { get; set; }

        public int RespinMode { get; set; }

        /// <summary>
        /// These three setters satisfy ISlot409ReSpinsCountersHolder, which exposes them
        /// write-only, so code that fills them through that interface has to read them back through
        /// this class.
        /// </summary>
        public int ReSpinCount { get; set; }

        public int ReSpinTotalAmount { get; set; }

        public Slot409ReSpinsCountersModel ReSpinsCountersModel { get; set; }

        public Slot409MilestonesModel MilestonesModel { get; set; }

        public SlotMysteryIconReplacementsModel MysteryIconReplacements { get; set; }

        public Slot409ChestRewardsModel ChestRewards { get; set; }

        public Slot409MultipliersModel Multipliers { get; set; }

        public Slot379SocialJackpot SocialJackpot { get; set; }
    }
}
