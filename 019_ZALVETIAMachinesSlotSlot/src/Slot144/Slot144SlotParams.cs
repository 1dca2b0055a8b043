/*
 * Slot params with 4 rows and two super symbols, ids 14 and 15, whose icon enumerator uses a
 * random correction function.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot144
{
    internal class Slot144SlotParams : SeparatedResourceSlotParams
    {
        private readonly Random _random;
        public Slot144SlotParams()
        {
            _random = new Random();
            SlotRows = 4;
            // Both super symbols are built from the same (4, 1) arguments, with ids 14 and 15.
            SuperSymbols = new List<Symbol>
            {
                new Symbol(14, 4, 1),
                new Symbol(15, 4, 1)
            };
            SceneVersion = SceneVersion.V2;
        }

        /// <summary>
        /// Ignores index and returns a random value from 4 to 9, since the upper bound of
        /// Random.Next is exclusive.
        /// </summary>
        private int CorrectionFunc(int index)
        {
            return _random.Next(4, 10);
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new SymbolEnumerator(SlotColumns, SlotRows, SuperSymbols, CorrectionFunc);
        }
    }
}
