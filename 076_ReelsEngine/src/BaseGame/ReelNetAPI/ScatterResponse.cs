/*
 * Plain data for a scatter result. It holds a list of ScatterInfo entries, possible wins,
 * progressive and jackpot fields, and an optional ScatterGameBoostItem. The lists and the boost
 * stay null unless filled.
 */
using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public class ScatterResponse
    {
		public int Choose;

        public List<long> PossibleWins;

        public List<ScatterInfo> ScatterInfos;

        public double ProgressivePrize;

        public bool JackpotWon;

        public bool ProceedEvaluation;

        public double TotalWin;
        public double AverageBet;
        
        public int InnerChoice;

        public ScatterGameBoostItem ScatterGameBoost;
    }

    public class ScatterGameBoostItem
    {
        public string BoostType;

        public double BoostValue;
    }
}
