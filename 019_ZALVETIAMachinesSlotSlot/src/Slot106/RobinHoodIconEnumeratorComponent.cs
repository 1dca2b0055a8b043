/*
 * Supplies the starting reels from the server's start response. Every wild or character symbol is
 * replaced with a random low icon, unless the last spin result lists that cell as restored. The
 * response's list is changed in place and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
    internal class RobinHoodIconEnumeratorComponent : GameConfigIconEnumeratorComponent
    {
        private readonly RobinHoodSlotParams _slotParameters;

        private readonly RobinHoodReelParams _reelParameters;
        
        private readonly Random _random = new Random();

        public RobinHoodIconEnumeratorComponent(RobinHoodReelParams reelParameters, RobinHoodSlotParams slotParameters) : base(null)
        {
            _reelParameters = reelParameters;
            _slotParameters = slotParameters;
        }

        protected override List<List<int>> GetInitialReels
        {
            get
            {
                var result = _responseWrapper.REStartGameResponse.InitialReels;
                var initIndexes = _responseWrapper.GameResponse.lastSpinResult.restoredIconsIndexes;

                var restoredMap = new bool[_slotParameters.SlotRows][];
                for (int i = 0; i < restoredMap.Length; i++)
                    restoredMap[i] = new bool[_slotParameters.SlotColumns];

                if (initIndexes != null)
                    foreach (var i in initIndexes)
                    {
                        // The row is flipped while the column is the plain remainder. Example:
                        // with 6 columns and 6 rows, index 8 gives column 2 and row 6 - 1 - 1 = 4.
                        var column = i % _slotParameters.SlotColumns;
                        var row = _slotParameters.SlotRows - i / _slotParameters.SlotColumns - 1;
                        restoredMap[row][column] = true;
                    }

                // result must have no more rows or columns than SlotRows and SlotColumns, or the
                // restoredMap lookup goes out of range.
                for (int rowIndex = 0; rowIndex < result.Count; rowIndex++)
                for (int columnIndex = 0; columnIndex < result[rowIndex].Count; columnIndex++)
                {
                    if(restoredMap[rowIndex][columnIndex]) continue;

                    var iconValue = result[rowIndex][columnIndex];
                    if (iconValue == _reelParameters.WildId || _reelParameters.Characters.Contains(iconValue))
                    {
                        // The upper bound of Random.Next is exclusive, so every LowIcons entry can
                        // be picked. An empty LowIcons list throws on indexing.
                        result[rowIndex][columnIndex] = _slotParameters.LowIcons[_random.Next(0, _slotParameters.LowIcons.Count)];
                    }
                }

                return result;
            }
        }
    }
}
