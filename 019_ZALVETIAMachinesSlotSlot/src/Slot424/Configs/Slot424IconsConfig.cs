/*
 * Icon id groupings for the game: lookups by tag and by icon count on a reel, lists of icon
 * categories, and single ids for the no-icon, empty and mystery cases. Slot424MainConfig.Load
 * replaces the whole object from its IconsConfig JSON key.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Configs
{
    public class Slot424IconsConfig
    {
        /// <summary>
        /// These five are public fields, not properties. Like the list properties below, they start
        /// as null, so a default-constructed instance has no tables.
        /// </summary>
        public Dictionary<int, string> JackpotIconsMapping;

        public Dictionary<int, List<int>> MysteryByIcons;

        public Dictionary<int, List<int>> FirstReelMysteryByIcons;

        public Dictionary<string, IList<int>> IconsIdsByTag;

        public Dictionary<int, List<int>> JackpotIconsByIconsCountOnReel;

        public int MaxIconsOnReel { get; set; }

        public int MinIconsOnReel { get; set; }

        public List<int> IconCountOnReel { get; set; }

        public List<int> ScatterIcons { get; set; }

        public List<int> RegularIcons { get; set; }

        public List<int> WildIcons { get; set; }

        public List<int> PriorityIconIds { get; set; }

        public List<int> FreeSpinSymbols { get; set; }

        public int NoIcon { get; set; }

        public int EmptyIconId { get; set; }

        public List<int> CashIcons { get; set; }

        public int MysteryIconId { get; set; }
    }
}
