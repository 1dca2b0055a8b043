/*
 * Supplies the symbols the reels draw. Placeholder ids from the base enumerator become the live
 * character or a corrected symbol, and in the two-wild mode reels 4 and above are forced to wild.
 * It also adjusts respinned reels' win tapes so a lone bonus at the reel's offset gets a bonus
 * placed before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
    class RobinHoodIconEnumerator : SymbolEnumerator
    {
        private readonly int _lineCount;
        private readonly RobinHoodReelParams _parameters;
        private readonly int[] _firstLineOffset;

        public RobinHoodIconEnumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction, RobinHoodReelParams parameters, int[][] symbolReels = null) : base(reelCount, lineCount, symbols, correctFunction, symbolReels)
        {
            _lineCount = lineCount;
            _parameters = parameters;

            _firstLineOffset = new int[_parameters.RespinnedReels.Count];
            for (int i = 0; i < _firstLineOffset.Length; i++)
            {
                // Example: lineCount 6 with RespinnedReels[0] = 3 gives offset 3 for reel 0.
                _firstLineOffset[i] = lineCount - _parameters.RespinnedReels[i];
            }
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            initialReels = ToReelLine(initialReels);
            foreach (var reel in initialReels)
                reel.Reverse();
            base.SetInitialReels(initialReels);
        }

        public override int GetNext(int reelIndex, uint enumerationIndex)
        {
            if (_parameters.With2WildReels && reelIndex > 3) 
                return _parameters.WildId;

            var current = base.GetNext(reelIndex, enumerationIndex);

            if (current == _parameters.RhombusEmptyIcons) 
                return _correctFunction(reelIndex);

            if (current == _parameters.CharacterOnReels) 
                return _parameters.Character;

            return current;
        }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            base.SetWinTapes(reel, CorrectWinTypes(reel, tapes.ToList()));
        }

        private IEnumerable<int> CorrectWinTypes(int reel, List<int> tapes)
        {
            if (reel < _firstLineOffset.Length)
            {
                var index =tapes.IndexOf(_parameters.BonusId); 
                // Fires only when the first bonus is exactly at the offset, is not at either end,
                // and is not followed by another bonus. Example: offset 3 and lineCount 6 turn
                // [a,b,c,B,d,e] into [a,b,B,B,d,e]. The list changed is the ToList copy.
                if (index == _firstLineOffset[reel] && index > 0 && index < _lineCount -1 && tapes[index+1] != _parameters.BonusId)  
                    tapes[index-1] = _parameters.BonusId;
            }

            return tapes;
        }
    }
}
