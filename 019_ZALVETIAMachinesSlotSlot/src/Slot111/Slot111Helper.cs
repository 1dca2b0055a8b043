using System.Collections.Generic;
using System.Linq;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot111 {
    /// <summary>The machine's reading of a spin's result.</summary>
    internal static class Slot111Helper {
        /// <summary>
        /// Whether a wild stands on a winning line: the wild then expands over its reel (the action plan's wild
        /// animations), and its activator, not the reels' stop, sets the footer idle once it has expanded.
        /// </summary>
        public static bool IsExpandedWildOnWinLines(List<WinLineResult> winLines, List<List<int>> viewReels) {
            return winLines != null && viewReels != null && winLines.Any(line => line.wild);
        }
    }
}
