/*
 * Holds the fixed icon indexes, free-spin mode ids, offsets, animation name and scene path shared
 * by the Wild Monkeys classes.
 */
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysConstants
    {
        //wilds
        public const int BANANA_PEEL_WILD_INDEX = 19;
        //icons
        public const int BONUS_ICON_INDEX = 1;
        public const int GOLD_ICON_INDEX = 99;
        public const string GOLD_ICON_NAME = "icon_gold";
        public static readonly List<int> TRANSFORM_TO_WILD_ICONS_INDEXES = new List<int> {15, 16, 17, 18};
        /// <summary>
        /// The action plan builder adds SURPRISE_WILDS_OFFSET to these, mapping 11 to 14 onto 20 to
        /// 23.
        /// </summary>
        public static readonly List<int> SURPRISE_ICONS_INDEXES = new List<int> {11, 12, 13, 14};

        /// <summary>
        /// Compared against a response's freeSpinModeId to choose the banana peel or silly monkey
        /// behaviour.
        /// </summary>
        public const int BANANA_PEEL_FREESPINS_ID = 1;
        public const int SILLY_MONKEY_FREESPINS_ID = 2;

        public const int SURPRISE_ICONS_OFFSET = 8;
        public const int SURPRISE_WILDS_OFFSET = 9;

        public const string SURPRISE_ICON_ANIMATION = "feature";

        public const string FEATURES_SCENE_NAME = "slot/features/scene.object";
    }
}
