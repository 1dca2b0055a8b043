/*
 * Classifies wheel prizes into display states: negative prizes are the jackpot ("platinum"), a
 * prize of exactly 1 is free spins ("free_spin"), and everything else maps to "coins_N". N is a
 * tier from 0 to 2, found by where the prize sits in the base class's coin prize list split into
 * thirds.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGame166;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Scatter
{
    internal class Slot177WheelStateProvider : WheelStateProvider
    {
        private const int FreeSpinsValue = 1;
        
        public Slot177WheelStateProvider(IEnumerable<double> prizes) : base(prizes) 
        {
            
        }

        public override bool IsJackpotWin(long prize)
        {
            return prize < 0;
        }

        public bool IsFreeSpinsWin(long prize)
        {
            return prize == FreeSpinsValue;
        }
        
        public override bool IsCoinsWin(long prize)
        {
            // Zero is neither a jackpot, free spins nor coins here, although GetState still
            // returns a coins state for it.
            return prize > 0 && !IsFreeSpinsWin(prize);
        }

        public int GetCoinsIndex(int index)
        {
            return GetCoinsIndex(_prizes[index]);
        }

        public override string GetState(int index)
        {
            var prize = _prizes[index];

            if (IsJackpotWin(prize))
            {
                return "platinum";
            }

            if (IsFreeSpinsWin(prize))
            {
                return "free_spin";
            }

            return $"coins_{GetCoinsIndex(prize)}";
        }

        public override int GetCoinsIndex(long prize)
        {
            // With 9 coin prizes coinsCount is 3: the first three give tier 0, those from index 6
            // give tier 2, and the rest give tier 1. With fewer than 3, Take(0) is empty and
            // Skip(0) keeps all of them, so every listed prize gives tier 2. A prize not in the
            // list gives tier 1.
            var coinsCount = _coinsPrizes.Count / 3;
            if (_coinsPrizes.Take(coinsCount).Contains(prize))
            {
                return 0;
            }

            return _coinsPrizes.Skip(coinsCount * 2).Contains(prize) ? 2 : 1;
        }
    }
}
