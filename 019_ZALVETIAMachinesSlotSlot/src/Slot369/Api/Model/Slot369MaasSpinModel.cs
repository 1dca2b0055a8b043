using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api.Model
{
    /// <summary>The model its spin, free spin and wheel answers are read into; the spin response the machine plays is made from it.</summary>
    public class Slot369MaasSpinModel : IRouteResponse, IUserBalanceResponse
    {
        public string NextRoute { get; set; }

        public List<List<int>> ViewReels { get; set; }

        public List<Line> WinLines { get; set; }

        public long WinAmount { get; set; }

        public string WinType { get; set; }

        public long BalanceInCoins { get; set; }

        public long Bet { get; set; }

        public int CurrentFreeSpinCount { get; set; }

        public int TotalFreeSpinCount { get; set; }

        public int NewFreeSpinCount { get; set; }

        public long FreeSpinsAccumulatedWin { get; set; }

        public Slot369WheelDto Wheel { get; set; }
    }
}
