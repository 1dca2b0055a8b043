using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Maas.Model;
using Newtonsoft.Json.Linq;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Model
{
    /// <summary>
    /// Slot384's spin as its route providers read it from the server's answer and its response provider hands it on
    /// as the slot's spin response.
    /// </summary>
    public class Slot384MaasSpinModel : IBaseMaasResponse, IExtraWinResponse, IUserBalanceResponse
    {
        public string NextRoute { get; set; }
        public GameField GameField { get; set; }
        public List<List<int>> ViewReels { get; set; }
        public List<Line> WinLines { get; set; }
        public long WinAmount { get; set; }
        public ExtraWinType WinType { get; set; }
        public long BalanceInCoins { get; set; }
        public long Bet { get; set; }
        public long AverageBet { get; set; }
        public int CurrentFreeSpinCount { get; set; }
        public int TotalFreeSpinCount { get; set; }
        public int NewFreeSpinCount { get; set; }
        public bool IsAnyFreeSpins { get; set; }
        public long FreeSpinAccumulatedWin { get; set; }

        /// <summary>
        /// The free spins' mode the answer chose, -1 where it chose none.
        /// </summary>
        public int FreeSpinMode { get; set; }

        /// <summary>
        /// The pick bonus's data as the server sends it (the bonus board reads it).
        /// </summary>
        public JObject PickBonusData { get; set; }

        public IDictionary<string, MilestoneUpdateDto> Milestones { get; set; }
    }
}
