/*
 * Holds the Slot182 grid size and icon ids, plus lists that group those ids by role: bonus,
 * scatter, wild, substituted, upper, anticipation and bug spawn. One id can sit in several lists;
 * the bonus icon, for instance, is in the bonus, scatter, upper and anticipation lists.
 */
using System.Collections.Generic;

// ReSharper disable InconsistentNaming

namespace ZALVETIA.Machines.Slot.Slot.Slot182
{
    internal class Slot182Constants
    {
        /// <summary>
        /// Used as the column count of the grid.
        /// </summary>
        public const int ReelCount = 5;
        /// <summary>
        /// Used as the row count of the grid.
        /// </summary>
        public const int LineCount = 4;

        /// <summary>
        /// These lists can use the const ids declared further down, because consts are fixed at
        /// compile time and do not depend on field order. Each list is a single shared mutable
        /// instance.
        /// </summary>
        public static readonly List<int> BonusIconIds = new List<int> { BonusIconId, BugOnBonusWildIconId, BonusWildIconId };

        /// <summary>
        /// Bonus ids and the bonus wild ids are included here too, so these icons also count as
        /// scatters wherever this list is used.
        /// </summary>
        public static readonly List<int> ScatterIconIds = new List<int>
        { ScatterIconId, BonusIconId, BugOnBonusWildIconId, BonusWildIconId, BugOnScatterWildIconId, ScatterWildIconId };

        public static readonly List<int> WildIconIds = new List<int>
        {
            WildIconId, BugOnWildIconId, SpecialIconId, BugOnBonusWildIconId, BonusWildIconId,
            BugOnScatterWildIconId, ScatterWildIconId, BugFromLighterIconId
        };

        public static readonly List<int> SubstitutedIconIds = new List<int>
        {
            WildIconId, BugOnWildIconId, BugOnBonusWildIconId, BonusWildIconId,
            BugOnScatterWildIconId, ScatterWildIconId, BugOnSpecialIconId, BugFromLighterIconId
        };

        public static readonly List<int> UpperIconIds = new List<int>
        {
            BonusIconId, ScatterIconId, BonusWildIconId, BugOnBonusWildIconId, ScatterWildIconId,
            BugOnScatterWildIconId, SpecialIconId, BugOnSpecialIconId, WildIconId, BugOnWildIconId, BugFromLighterIconId
        };

        public static readonly List<int> AnticipationIconIds = new List<int>
        {
            BonusIconId, ScatterIconId, BonusWildIconId, ScatterWildIconId
        };

        public static readonly List<int> BugsSpawnIconIds = new List<int>
            { BugOnBonusWildIconId, BugOnScatterWildIconId, BugOnSpecialIconId };

        public const int WildIconId = 2;
        public const int BonusIconId = 0;
        public const int ScatterIconId = 1;
        public const int SpecialIconId = 3;
        public const int MysteryIconId = 14;
        public const int BugOnWildIconId = 13;
        public const int BugOnSpecialIconId = 19;
        public const int BugFromLighterIconId = 20;
        public const int BonusWildIconId = 16;
        public const int ScatterWildIconId = 18;
        public const int BugOnBonusWildIconId = 15;
        public const int BugOnScatterWildIconId = 17;
        public const string AlternativeFreeSpinsSound = "reels_spin_0";
    }
}
