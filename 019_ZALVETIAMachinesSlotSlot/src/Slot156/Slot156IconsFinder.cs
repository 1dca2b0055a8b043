/*
 * Collects every visible reel cell from the current spin whose symbol id is among the requested
 * ones, returning their positions in shuffled order. Initialize must run before FindIcons, since
 * the search reads the stored environment's spin result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot134.SubstituteWild;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot156
{
    internal class Slot156IconsFinder : IIconsFinder
    {
        /// <summary>
        /// Reused across calls to supply the random sort keys that shuffle the results.
        /// </summary>
        private readonly Random _random = new Random();

        private ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment _machineEnvironment;
        public void Initialize(ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment machineEnvironment)
        {
            _machineEnvironment = machineEnvironment;
        }

        /// <summary>
        /// Each match becomes an IconIndex of row, reel and symbol id; no ids or no matches give an
        /// empty list.
        /// </summary>
        public IList<IconIndex> FindIcons(params int[] icons)
        {
            var reelsResult = _machineEnvironment.ResponseWrapper.SpinResult.viewReels;
            var indices = new List<IconIndex>();

            for (var reel = 0; reel < reelsResult.Count; reel++)
            {
                for (var icon = 0; icon < reelsResult[reel].Count; icon++)
                {
                    var drawIndex = reelsResult[reel][icon];

                    if (icons.Any(x => x == drawIndex))
                        indices.Add(
                            new IconIndex(icon, reel, drawIndex, true));
                }
            }

            // Не отдавать в предсказуемом виде
            return indices.OrderBy(x => _random.Next()).ToList();
        }
    }
}
