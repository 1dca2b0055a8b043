/*
 * Classifies wheel sectors by prize: 1 and 2 are jackpots, other positive values are coins, and
 * negative values are picks. It builds the state name for each sector. Coin prizes are kept sorted
 * so a coin sector can be ranked as the lowest, a middle or the highest. The classification
 * methods are virtual, so a subclass can redefine them.
 */
using System;
using ZALVETIA.Machines.Slot.SlotCommon.Slot134;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Minigame.MiniGame166
{
    /// <summary>
    /// Містить методи для керування станом секторів колеса
    /// </summary>
    public class WheelStateProvider
    {
        //values for COINS multiplication
        private const int OneJackpotValue = 1;
        private const int TwoJackpotValue = 2;
        //Sector index from left side, coins with min value
        protected const int MinCoinsIndex = 0;
        //index of middle sector with sum of coins
        protected const int MiddleCoinsIndex = 1;
        // Sector index from middle side, coins with max value
        protected const int MaxCoinsIndex = 2;

        protected readonly IList<long> _prizes;
        protected readonly IList<long> _coinsPrizes;

        public WheelStateProvider(IEnumerable<double> prizes)
        {
            // Prizes are truncated to long, so 2.7 becomes 2, which counts as a jackpot.
            _prizes = prizes.Select(i => (long)i).ToArray();
            // Where(IsCoinsWin) binds to the long overload. Because that overload is virtual, a
            // subclass override runs here before the subclass constructor body.
            _coinsPrizes = _prizes.Where(IsCoinsWin).OrderBy(item => item).ToArray();

        }

        public virtual bool IsJackpotWin(long prize)
        {
            return prize == OneJackpotValue || prize == TwoJackpotValue;
        }

        public int GetSectorIndex(int increment)
        {
            // Collects the jackpot sectors whose prize equals increment, so only an increment of 1
            // or 2 finds any. The result comes from RandomIconHelper over those indexes.
            var jackpontsIndexes = _prizes
                .Select((item, index) => new { Index = index, Prize = item })
                .Where(item => IsJackpotWin(item.Prize) && item.Prize == increment)
                .Select(item => item.Index)
                .ToArray();

            return new RandomIconHelper(jackpontsIndexes).GetRandomIcon();
        }

        /// <summary>
        /// check sector
        /// </summary>
        public bool IsCoinsWin(int index)
        {
            var prize = _prizes[index];
            return IsCoinsWin(prize);
        }

        /// <summary>
        /// check bonus sector
        /// </summary>
        public virtual bool IsCoinsWin(long prize)
        {
            // Zero counts as neither coins, a jackpot nor picks.
            return prize > 0 && !IsJackpotWin(prize);
        }

        /// <summary>
        /// check bonus sector
        /// </summary>
        public bool IsPicksWin(long prize)
        {
            return prize < 0;
        }

        #region State

        public virtual string GetState(int index)
        {
            var prize = _prizes[index];

            if (IsJackpotWin(prize))
            {
                return $"jackpot_{prize}";
            }

            if (IsCoinsWin(prize))
            {
                var coinsIndex = GetCoinsIndex(prize);
                return $"coins_{coinsIndex}";
            }

            // Reached for zero and negative prizes: -10 gives "spins_10" and 0 gives "spins_0".
            var spinsCount = Math.Abs(prize);
            return $"spins_{spinsCount}".ToLowerInvariant();
        }

        public string GetFormatedValue(int sectorIndex)
        {
            return Math.Abs(_prizes[sectorIndex])
                .ToShortenedString(3, 3, "#.###");
        }

        public virtual int GetCoinsIndex(long prize)
        {
            // Ranks against the sorted coin prizes. With [50, 100, 200], 50 gives 0, 200 gives 2
            // and 100 gives 1. First throws if no sector holds coins.
            if (_coinsPrizes.First() == prize)
            {
                return MinCoinsIndex;
            }

            if (_coinsPrizes.Last() != prize)
            {
                return MiddleCoinsIndex;
            }

            return MaxCoinsIndex;
        }
        #endregion
    }
}
