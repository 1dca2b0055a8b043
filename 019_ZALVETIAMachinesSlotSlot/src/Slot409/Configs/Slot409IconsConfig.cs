using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Configs
{
    /// <summary>
    /// The machine's icon ids: the wild (1) and the regular icons (1 to 12), the scatters by colour
    /// (green 13, as its slot parameters name the scatter, blue 14, white 15) with their giant
    /// forms (79 to 81, beside the giant wild 68 and the giant regular icons 69 to 78), the two
    /// mystery icons, the chests and the re-spins' re-trigger icon.
    /// </summary>
    public class Slot409IconsConfig
    {
        public int Mystery1 { get; } = 16;

        public int Mystery2 { get; } = 17;

        /// <summary>
        /// A giant icon covers nine cells (three reels by three rows).
        /// </summary>
        public int GiantIconSize { get; } = 9;

        public IList<int> RegularIcons { get; } = Enumerable.Range(1, 12).ToList();

        public IList<int> RegularBigIconsIds { get; } = Enumerable.Range(68, 11).ToList();

        public IDictionary<string, IList<int>> ScatIconsByColor { get; } = new Dictionary<string, IList<int>>
        {
            { "green", new List<int> { 13, 79 } },
            { "blue", new List<int> { 14, 80 } },
            { "white", new List<int> { 15, 81 } }
        };

        public IDictionary<string, IList<int>> StickyIconsByTag { get; } = new Dictionary<string, IList<int>>
        {
            { "scatter_green", new List<int> { 13 } },
            { "scatter_blue", new List<int> { 14 } },
            { "scatter_white", new List<int> { 15 } },
            { "brown_chest", new List<int> { 18 } },
            { "black_chest", new List<int> { 19 } },
            { "white_chest", new List<int> { 20 } }
        };

        /// <summary>
        /// The re-trigger icon, which turns into the empty icon (0) once it has added its re-spins.
        /// </summary>
        public IList<int> RsRetriggerIndexes { get; } = new List<int> { 21 };

        public IDictionary<int, int> RetriggerIconsMapping { get; } = new Dictionary<int, int> { { 21, 0 } };

        public IList<int> AllScatIcons => ScatIconsByColor.Values.SelectMany(i => i).ToList();

        public IList<int> AllStickyIconIndexes => StickyIconsByTag.Values.SelectMany(i => i).Union(AllScatIcons).ToList();
    }
}
