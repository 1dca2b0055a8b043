using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot164
{
    /// <summary>
    /// What machine 164's parts share (its builder makes one and hands it to its parameters, reel engine, wheel,
    /// domino feature and transition; 193's builder as well): the wild reels' table the wheel fills, and the domino
    /// panel's data. Its paths' lengths are those of the panel's angle table (10 to 30 dominoes, a hundred in all, as
    /// the feature's progress counts); its dominoes the double-six set, the last the gold one the last flying object
    /// shows (the set and its order invented: no file gives them).
    /// </summary>
    public class Slot164SharedDataStorage
    {
        private const int MaxDominoPips = 6;

        /// <summary>Each reel's wild rows, by reel (the wheel of fortune's prize).</summary>
        public List<List<int>> WildReelsTable { get; } = new List<List<int>>();

        /// <summary>The dominoes' halves (top, bottom) by domino id.</summary>
        public List<Tuple<int, int>> DominoIds { get; } = Enumerable.Range(0, MaxDominoPips + 1)
            .SelectMany(top => Enumerable.Range(top, MaxDominoPips + 1 - top).Select(bottom => Tuple.Create(top, bottom)))
            .ToList();

        /// <summary>The dominoes each path of the panel holds, path by path.</summary>
        public List<int> PathsItemsCount { get; } = new List<int> { 10, 15, 20, 25, 30 };

        /// <summary>The engines in play (the slots' switch's choice, which the game state machine reads).</summary>
        public List<int> ActiveEngines { get; } = new List<int>();

        /// <summary>Whether the domino feature runs (its timer has not run out).</summary>
        public bool IsDominoFeatureEnabled { get; set; }
    }
}
