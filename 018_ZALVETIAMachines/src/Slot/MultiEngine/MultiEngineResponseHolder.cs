/*
 * Holds one spin response split over a multi-engine slot's engines as three parallel lists indexed
 * by engine: its part of the view, its win lines and whether it plays. The constructor fills each
 * list with null or false entries, one per engine, and Clear resets them in place without changing
 * their counts.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>A spin response split over a multi-engine slot's engines: an entry an engine.</summary>
    public class MultiEngineResponseHolder : IMultiEngineResponseHolder
    {
        public MultiEngineResponseHolder(int enginesCount)
        {
            SubViewReels = Enumerable.Repeat<List<List<int>>>(null, enginesCount).ToList();
            SubWinLines = Enumerable.Repeat<List<Line>>(null, enginesCount).ToList();
            IsActiveEngines = Enumerable.Repeat(false, enginesCount).ToList();
        }

        public List<List<List<int>>> SubViewReels { get; }

        public List<List<Line>> SubWinLines { get; }

        public List<bool> IsActiveEngines { get; }

        public void Clear()
        {
            // The constructor gave all three lists the same count, so the loop indexes the other
            // two by the count of IsActiveEngines.
            for (var i = 0; i < IsActiveEngines.Count; i++)
            {
                SubViewReels[i] = null;
                SubWinLines[i] = null;
                IsActiveEngines[i] = false;
            }
        }
    }
}
