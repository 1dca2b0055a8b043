/*
 * Holds the answer to a regular spin, a free spin or a re-spin once it has been read in. The class
 * has only auto-properties and no logic, so any checks or defaults come from the code that reads
 * the answer into it and the code that turns it into the machine's spin response. Besides the
 * machine's own re-spin types, it reuses DTOs from Slot332, Slot355 and Slot379 and the shared
 * jackpot models.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Model;
using ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model.Respins;
using Evtero;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Model
{
    /// <summary>
    /// The model its spin, free spin and re-spin answers are read into; the spin response the
    /// machine plays is made from it.
    /// </summary>
    public class Slot455MaasSpinModel : IBaseMaasResponse, IExtraWinResponse, IUserBalanceResponse
    {
        public string NextRoute { get; set; }

        public GameField GameField { get; set; }

        public List<List<int>> ViewReels { get; set; }

        /// <summary>
        /// Line here is ReelsEngine's Line, chosen by the using alias at the top, not a type of
        /// this machine.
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

        public Slot455RespinsWonDto RespinsWon { get; set; }

        public Slot455RespinsCounterDto Respins { get; set; }

        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }

        public Slot379SocialJackpotDto SocialJackpot { get; set; }

        public PrizePoolsModel PrizePools { get; set; }

        public PersonalJackpotModel PersonalJackpot { get; set; }

        public Slot355StickyIconsModel NewStickyIcons { get; set; }

        /// <summary>
        /// Keyed by a field position; each value also carries a Position of its own, and nothing
        /// here keeps the two equal.
        /// </summary>
        public Dictionary<Point, Slot455IconValueModel> IconValues { get; set; }

        public Slot455FreeSpinsInitialValueModel FreeSpinsInitialValueData { get; set; }
    }
}
