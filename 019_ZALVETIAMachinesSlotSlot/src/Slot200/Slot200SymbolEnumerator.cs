/*
 * Replaces out-of-range starting symbols before the base enumerator takes them. Any cell outside 2
 * to 12 gets a random id, written into the caller's list itself.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    using System;
    using System.Collections.Generic;
    using ReelsEngine;

    public class Slot200SymbolEnumerator : SymbolEnumerator
    {
        private const int MinIconId = 2;
        private const int MaxIconId = 12;

        public Slot200SymbolEnumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction, int[][] symbolReels = null) : base(reelCount, lineCount, symbols, correctFunction, symbolReels)
        {
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            var rnd = new Random();
            for (int i = 0; i < initialReels.Count; i++)
            {
                for (int j = 0; j < initialReels[i].Count; j++)
                {
                    if (initialReels[i][j] < MinIconId || initialReels[i][j] > MaxIconId)
                    {
                        // rnd.Next(10) gives 0 to 9, so a replacement falls between 2 and 11; 12
                        // is kept when already present but never picked.
                        initialReels[i][j] = MinIconId + rnd.Next(10);
                    }
                }
            }

            base.SetInitialReels(initialReels);
        }
    }
}
