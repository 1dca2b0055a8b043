/*
 * Shared constants for the Slot81 game: icon index limits, an iPad offset and scale, state names,
 * a placeholder name pattern and a draw order.
 */
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    internal static class DragonChaseConstats
    {
        /// <summary>
        /// DragonChaseIconEnumerator replaces any icon index above this value with a random index
        /// from 3 to 11.
        /// </summary>
        public const int MAX_ORDINARY_ICON_INDEX = 11;
        public const int STICKY_WILD_INDEX = 20;
        public const int TRANSFORMED_WILD_INDEX = 21;
        public const int ORDINARY_WILD_INDEX = 2;

        public static readonly Vector2D IPAD_OFFSET = new Vector2D(-35, 15);
        public static readonly Vector2D IPAD_SCALE = new Vector2D(1.05f, 1.05f);

        public const string STATIC_BLUE  = "blue";
        public const string STATIC_RED = "red";
        public const string STATIC_DEFAULT = "default";
        public const string STATIC_DOUBLE = "double";
        public const string STATIC_DOUBLE_GOLD = "double_gold";
        public const string STATIC_GOLD = "gold";
        public const string ICONS_PLACEHOLDER_PATTERN = "container_icon_{0}";
        public const int DRAW_ORDER = 1000;
    }
}
