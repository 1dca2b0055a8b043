using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Model;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Model
{
    /// <summary>The start as the machine reads it: the field shown (row by row), the balance, the bets and the next route.</summary>
    public class Slot408MaasStartGameModel : IRouteResponse, IUserBalanceResponse
    {
        public string NextRoute { get; set; }

        public List<List<int>> ViewReels { get; set; }

        public long BalanceInCoins { get; set; }

        public List<long> Bets { get; set; }

        public long LastBet { get; set; }
    }

    /// <summary>A spin as the machine reads it: its field (reel by reel), win lines, win and its kind, bet and the next route.</summary>
    public class Slot408MaasSpinModel : IRouteResponse
    {
        public string NextRoute { get; set; }

        public List<List<int>> ViewReels { get; set; }

        public List<Line> WinLines { get; set; }

        public long WinAmount { get; set; }

        public string WinType { get; set; }

        public long Bet { get; set; }
    }
}
