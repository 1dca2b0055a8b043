/*
 * Holds the Slot88 icon ids, id offsets, animation event names and timings used by the butterfly,
 * horse and enumerator code. Ids above MAX_SIMPLE_ICON_ID are transform ids, which are mapped back
 * to shown ids by subtracting a CORRECT_ value or MAX_SIMPLE_ICON_ID. Timings are milliseconds,
 * passed straight to interval actions.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot88
{
    internal class Slot88Constants
    {
        public const int MIN_LOW_ICON_ID = 6;

        /// <summary>
        /// The enumerator replaces this id with a random id from MIN_LOW_ICON_ID up to but
        /// excluding this value.
        /// </summary>
        public const int EMPTY_ICON_ID = 13;
        public const int STICKY_HORSE_ID_DURING_FREE_SPINS = 14;
        public const int SIMPLE_HORSE_ID_DURING_FREE_SPINS = 15;
        public const int CORRECT_SIMPLE_ICON_VALUE = 15;

        public const int MAX_SIMPLE_ICON_ID = 16;
        public const int STICKY_ICON_ID = 17;

        public const int MAX_BUTTERFLY_TRANSFORM_ID = 27;
        public const int MIN_BUTTERFLY_TRANSFORM_ID_TO_HORSE = 28;
        public const int MAX_BUTTERFLY_TRANSFORM_ID_TO_HORSE = 29;
        public const int MIN_BUTTERFLY_TRANSFORM_ID_TO_HORSE_BY_FREE_SPINS = 30;
        public const int MAX_BUTTERFLY_TRANSFORM_ID_TO_HORSE_BY_FREE_SPINS = 31;
        public const int CORRECT_HORSE_ICONS_VALUE = 28;
        public const int CORRECT_HORSE_ICONS_VALUE_DURING_FREE_SPINS = 30;
        public const int MAX_WIN_ICONS_PER_LAST_REEL = 4;
        public const int LAST_POSSIBLE_FOR_WIN_REEL_INDEX = 3;

        public static readonly string PARTICLES_ANIMATION_ID = "particles";
        public static readonly string ANIMATION_ID = "anim";

        public static readonly List<int> PRIORITIZED_DRAW_ORDER_ICONS
            = new List<int> {0, 1, STICKY_HORSE_ID_DURING_FREE_SPINS, SIMPLE_HORSE_ID_DURING_FREE_SPINS};

        public const int WAIT_ANIMATION_DURATION = 1100;
        public const int EXTRA_HORSE_ANIMATION_DELAY = 150;

        public const int FLY_EXTRA_FREE_SPIN_TIME = 700;
        public const int EXTRA_FREE_SPIN_PAUSE_DURATION = 1500;
    }
}
