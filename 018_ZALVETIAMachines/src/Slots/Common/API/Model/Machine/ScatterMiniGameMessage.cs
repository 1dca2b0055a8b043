using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// The server's answer to a scatter selection: what each choice would have won, the choices (a wheel's sectors), the
    /// one chosen and its prize, whether it won the jackpot, the game's total win and the features it gives (the choices'
    /// fields as the scatter response names them; choose, progressivePrize, jackpotWon, totalWin invented: no file names them).
    /// </summary>
    public class ScatterMiniGameMessage
    {
        public List<long> possibleWins;
        public List<ScatterInfo> scatterInfos;
        public int choose;
        public double progressivePrize;
        public bool jackpotWon;
        public double totalWin;
        public List<FeatureMessage> fatures;
    }
}
