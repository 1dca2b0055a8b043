/*
 * Numeric and string constants for the Slot85 game: icon and animation indices, wild icon ids, the
 * offset that turns transformable icons into their base ids, and the pattern names that
 * KingOfGrillIconModel collects animations for.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    internal class KingOfGrillConstants
    {
        public const int GRILL_ICON_INDEX = 21;
        public const int BOOM_ANIMATION_INDEX = 23;
        public const int GRILL_MASTER_ANIMATION_INDEX = 24;

        public const int WILD_NORMAL = 2;
        public const int WILD_MULTIPLIER_X2 = 19;
        public const int WILD_MULTIPLIER_X3 = 20;
        public const int WILD_CATCH_X2 = 25;
        public const int WILD_CATCH_X3 = 26;

        public const int TRANSFORM_OFFSET = 8;

        /// <summary>
        /// Holds 11 to 18; subtracting TRANSFORM_OFFSET maps them to 3 to 10.
        /// </summary>
        public static readonly List<int> ICONS_TRANSFORM_TO_WILD = Enumerable.Range(11, 8).ToList();

        public const string ROCKET_PATTERN = "rocket";
        public const string SAUSAGE_PATTERN = "sausage";
        public const string STEAK_PATTERN = "steak";
        public const string STATIC_PATTERN = "static";
    }
}
