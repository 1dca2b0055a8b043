/*
 * Symbol enumerator that keeps respin-wild ids out of spinning and initial reels. GetNext reports
 * the id one above RespinWildId as -1. SetInitialReels replaces every id at or above RespinWildId
 * with the correction function's value before the base class stores the reels.
 */
using System;
using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot100
{
    internal class JackAndBeanIconEnumerator : SymbolEnumerator
    {
        private readonly JackAndBeanSlotParams _parameters;

        public JackAndBeanIconEnumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction, JackAndBeanSlotParams parameters, int[][] symbolReels = null)
            : base(reelCount, lineCount, symbols, correctFunction, symbolReels)
        {
            _parameters = parameters;
        }

        public override int GetNext(int reelIndex, uint enumerationIndex)
        {
            int icon = base.GetNext(reelIndex, enumerationIndex);
            
            return icon == _parameters.RespinWildId + 1 ? -1 : icon;
        }
        
        public override void SetInitialReels(List<List<int>> initialReels)
        {
            for (int reel = 0; reel < initialReels.Count; reel++)
                for (int i = 0; i < initialReels[reel].Count; i++)
                    if (initialReels[reel][i] >= _parameters.RespinWildId)
                        initialReels[reel][i] = _correctFunction(i);
            
            base.SetInitialReels(initialReels);
        }
    }
}
