using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.Config
{
    /// <summary>
    /// All three wild ids here are registered as wild icons in Slot174SlotParams.
    /// </summary>
    internal class Slot174Jackpot
    {
        public int ProgressiveReplaceIconId { get; set; }

        public int WildIconId { get; set; }

        public int WildProgressiveIconId { get; set; }

        public int WildProgressiveFakeIconId { get; set; }

        // The rest as the builder, the jackpot panel and its flights read them (times in milliseconds).

        /// <summary>The progressives of the panel's jackpots, in its order.</summary>
        public int[] JackpotProgressiveIds { get; set; } = new int[0];

        public int ScatterIconId { get; set; }

        public int JackpotBoost1xIconId { get; set; }

        public int JackpotBoost2xIconId { get; set; }

        /// <summary>The boost icons that play their own sound as they animate (each an "icon_N_sound" node).</summary>
        public List<int> JackpotBoostIconsId { get; set; } = new List<int>();

        public int WildProgressiveStickyIconId { get; set; }

        public int JackpotBoost1xFrameIconId { get; set; }

        public int JackpotBoost2xFrameIconId { get; set; }

        /// <summary>The progressive whose progress counts the collected wilds (its checkpoints are the jackpot's levels).</summary>
        public int WildPrigressiveId { get; set; }

        public int OneMoreFreeSpinIconId { get; set; }

        public int CountersShiftDelay { get; set; }

        public int WildFlyDelay { get; set; }

        public int RandomBoostShowInterval { get; set; }

        public int RandomBoostHideInterval { get; set; }

        /// <summary>The levels (from 1) a base game's teaser shows.</summary>
        public int[] RandomBoostLevels { get; set; } = new int[0];

        public int DelayBeforeShowFinalAnimation { get; set; }

        public int FinalAnimationShowTime { get; set; }
    }
}
