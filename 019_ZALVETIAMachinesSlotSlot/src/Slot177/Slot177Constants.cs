/*
 * Holds the icon ids, counts and state names used by this machine, plus id groups built from those
 * ids.
 */
using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot177
{
    public class Slot177Constants
    {
        public const int ScatterIconId = 1;
        public const int WildIconId = 2;
        public const int CommonRapidFireIconId = 12;
        public const int PlatinumRapidFireIconId = 13;
        public const int WheelOfFortuneIconId = 14;
        public const int CheatJackpotIconId = 15;
        public const int CheatBonusIconId = 16;
        public const int PlatinumJackpotId = 6;

        public const int SectorsCount = 16;
        public const int JackpotsCount = 6;

        public const string PlatinumJackpotSectorStateId = "platinum";
        public const string FreeSpinBackground = "show";
        public const string RegularSpinBackground = "default";
        public const string BackgroundSceneObject = "fs_bg";

        /// <summary>
        /// These are the plain scatter (1) and the wheel of fortune icon (14), the same two ids
        /// that Slot177SlotParams registers as scatter icons.
        /// </summary>
        public static readonly int[] ScatterIconIds = { ScatterIconId, WheelOfFortuneIconId };
        public static readonly int[] JackpotIconIds = { CommonRapidFireIconId, PlatinumRapidFireIconId };
        /// <summary>
        /// Combines both scatter ids with both rapid fire ids. The wild id 2 is not part of this
        /// group.
        /// </summary>
        public static readonly int[] LandingIconIds = { ScatterIconId, CommonRapidFireIconId, PlatinumRapidFireIconId, WheelOfFortuneIconId};
        /// <summary>
        /// Groups the wheel of fortune id with the two cheat ids, giving 14, 15 and 16.
        /// </summary>
        public static readonly List<int> Minigames = new List<int> { WheelOfFortuneIconId, CheatJackpotIconId, CheatBonusIconId };
        public static readonly Vector2D IPadPositionCorrection = new Vector2D(60, 110);
    }
}
