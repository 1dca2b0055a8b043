using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.Config
{
    internal class Slot174RandomWild
    {
        public int ChangedIconsPerFreespin { get; set; }

        public int CountOfReelForRandomWild1 { get; set; }

        public int CountOfReelForRandomWild2 { get; set; }

        public List<int> ReelForRandomWild { get; set; }

        /// <summary>
        /// Together with ReplaceFromStartId, this forms an inclusive range of random-wild icon ids.
        /// The end must not be below start − 1.
        /// </summary>
        public int ReplaceFromEndId { get; set; }

        public int ReplaceFromStartId { get; set; }

        public int RandomWildSubstituteIconId { get; set; }

        /// <summary>Milliseconds from the tip's animation to the first coin wild (the random wild component's delay).</summary>
        public int DelayBeforeReplaceIcons { get; set; }
    }
}
