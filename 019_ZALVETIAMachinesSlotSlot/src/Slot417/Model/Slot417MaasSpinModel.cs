/*
 * Holds the fields of a spin, free spin or re-spin answer as settable auto-properties with no
 * logic of its own. Through its four interfaces, shared code can read the base response, the extra
 * win, the balance and the award zone from the same object.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Model
{
    /// <summary>
    /// The model its spin, free spin and re-spin answers are read into; the spin response the
    /// machine plays is made from it.
    /// </summary>
    public class Slot417MaasSpinModel : IBaseMaasResponse, IExtraWinResponse, IUserBalanceResponse, ISpinAwardZoneResponse
    {
        public string NextRoute { get; set; }

        public GameField GameField { get; set; }

        /// <summary>
        /// Indexed as [reel][row], the layout the landing animator reads.
        /// </summary>
        public List<List<int>> ViewReels { get; set; }

        public Combinations Combinations { get; set; }

        public List<Line> WinLines { get; set; }

        /// <summary>
        /// The amount won by this spin alone; the two accumulated wins below carry separate running
        /// totals for free spins and re-spins.
        /// </summary>
        public long WinAmount { get; set; }

        public ExtraWinType WinType { get; set; }

        public WinInfo WinInfo { get; set; }

        public long BalanceInCoins { get; set; }

        public long AverageBet { get; set; }

        public long Bet { get; set; }

        /// <summary>
        /// Current and total free spin counts are separate, so the spins left can be derived from
        /// them.
        /// </summary>
        public int CurrentFreeSpinCount { get; set; }

        public int TotalFreeSpinCount { get; set; }

        public bool IsAnyFreeSpins { get; set; }

        public int NewFreeSpinCount { get; set; }

        public long FreeSpinAccumulatedWin { get; set; }

        public long ReSpinAccumulatedWin { get; set; }

        public Slot417MysteryIcon MysteryIcon { get; set; }

        /// <summary>
        /// RespinsWon and Respins use distinct DTO types: one for re-spins won by this answer, one
        /// for the running counter.
        /// </summary>
        public Slot417RespinsWonDto RespinsWon { get; set; }

        public Slot417RespinsCounterDto Respins { get; set; }

        public AwardZoneModel AwardZone { get; set; }

        public AwardZoneCheckpointsModel AwardZoneCheckpoints { get; set; }

        public PrizePoolsModel PrizePools { get; set; }

        public PersonalJackpotModel PersonalJackpot { get; set; }
    }
}
