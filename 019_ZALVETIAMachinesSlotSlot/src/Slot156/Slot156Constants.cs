/*
 * Shared Slot156 icon and progressive ids, two icon id arrays and a scene object name.
 */
using System.Linq;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot156
{
    internal class Slot156Constants
    {
        public const int BaseGameProgressiveId = 4;
        public const int FreeSpinsProgressiveId = 5;

        public const int BaseGameCollectibleId = 12;
        public const int FreeSpinsCollectibleId = 14;
        public const int DetonatorId = 13;

        public const int LastFSWildId = 15;
        public const int BaseGameExplodingIconId = 27;
        public const int FSExplodingIconId = 28;

        public const int SubstituteWildId = 29;
        public const int SubstituteDetonatorId = 30;

        public static int[] WildDuplicatedIcons = {
            16, 17, 18, 19, 20, 21, 22, 23, 24, 26
        };

        /// <summary>
        /// Union keeps first-seen order and drops duplicates, giving 16 to 24, then 26, then 13
        /// (the DetonatorId value). It is computed once at type initialization, after
        /// WildDuplicatedIcons, which is declared above it.
        /// </summary>
        public static int[] BaseGameSubstitutedIcons= WildDuplicatedIcons
            .Union(new List<int> {13}).ToArray();

        public const string ProgressPanelHolderName = "progress_bar_holder";

		public const int ScatterId = 1;
	}
}
