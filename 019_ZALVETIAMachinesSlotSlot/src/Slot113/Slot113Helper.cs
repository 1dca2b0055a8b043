/*
 * Keeps the icon IDs and animation names for this slot, together with checks on spin data. The
 * jackpot checks look at the visible reels, and the random-multiplier checks look at a spin result
 * or a spin response.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;
using SpinResult = Slots.Common.API.Model.Machine.SpinResult;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    public class Slot113Helper
    {
        public const int JACKPOT_ICON_ID = 13;

        public const int DOUBLE_JACKPOT_ICON_ID = 16;
        
        public const int RANDOM_WILD_ICON_ID = 14;

        /// <summary>
        /// The sticky IDs equal the plain random-wild IDs (14 and 15), so code that checks one ID
        /// also matches the other.
        /// </summary>
        public const int RANDOM_WILD_STICKY_ICON_ID = 14;

        public const int RANDOM_WILD_REEL_ICON_ID = 15;

        public const int RANDOM_WILD_REEL_STICKY_ICON_ID = 15;

        public const int ORDINARY_ICON_START_ID = 6;

        public const int ORDINARY_ICON_END_ID = 12;

        public const int SCATTER_ICON_ID = 1;


        public static readonly IList<int> JACKPOT_ICONS = new[] { JACKPOT_ICON_ID, DOUBLE_JACKPOT_ICON_ID };

        public const int JACKPOT_PROGRESSIVE_STATE_START_ID = 1;

        public const string ANTICIPATION_PATTERN = "anticipation";

        public const string ANIM_PATTERN = "anim";

        public const string REPEATED_PATTERN = "repeated";

        public static bool IsJackpotIconOnReel(List<List<int>> viewReels, int reelNum)
        {
            // A reel number past the last reel gives false instead of an index error.
            if (reelNum >= viewReels.Count)
            {
                return false;
            }

            return viewReels[reelNum].Any(icon => JACKPOT_ICONS.Contains(icon));
        }

        public static bool IsJackpotIconOnLastReel(List<List<int>> viewReels)
        {
            return IsJackpotIconOnReel(viewReels, viewReels.Count - 1);
        }

        public static bool IsRandomMultiplierReceived(SpinResult spinResult)
        {
            if(spinResult == null)
            {
                return false;
            }

            // Both values must be positive: a multiplier of 2 with a win amount of 0 gives false,
            // and a null argument also gives false.
            return spinResult.randomEventMultiplier > 0 && spinResult.winAmount > 0;
        }

        public static bool IsRandomMultiplierReceived(SpinResponse spinResponse)
        {
            if(spinResponse == null)
            {
                return false;
            }

            return spinResponse.RandomEventMultiplier > 0 && spinResponse.WinAmount > 0;
        }
    }
}
