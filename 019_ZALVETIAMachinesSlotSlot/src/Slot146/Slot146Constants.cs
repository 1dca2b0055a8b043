/*
 * Holds the fixed resource names, icon ids, counts, timings and scale table that this machine's
 * components share. The icon enumerator reads the fake and replacement ids, and the slot
 * parameters derive the row count from ScalablePartCount.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot146
{
	internal static class Slot146Constants
    {
        /// <summary>
        /// The scatter's landing animations, named by the builder's landed icons (their names invented: no file
        /// names them).
        /// </summary>
        public const string LeopardResource = "leopard";
        public const string MoveToAnti = "move_to_anti";

        public const int ScatterIconId = 1;

        public const int SimpleLineCount = 4;

        /// <summary>
        /// The icon enumerator swaps this id for a random one from MinChangeIconId upward before it
        /// reaches the reels.
        /// </summary>
        public const int FakeIconId = 14;
        public const int MinChangeIconId = 3;

        public const int HippoAnimShift = 4;

        public const int MaxShakeOffset = 5;

        /// <summary>
        /// The slot parameters multiply this by 4, giving 8 rows.
        /// </summary>
        public const int ScalablePartCount = 2;

        public const int HippoAnimationTime = 2400;
        public const int ScaleDuration = 500;
        public const int TimeBeforeScale = 900;
        public const int TimeBetweenScale = 150;
        public const int ShakeFrequency = 50;
        public const int ReelOffset = 50;

        /// <summary>
        /// Each value is 4 / (4 + key): key 1 gives 0.8, key 2 about 0.66, key 3 about 0.57 and key
        /// 4 0.5. Looking up a key outside 0 to 4 with the indexer throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<int, float> ScaleFactor = new Dictionary<int, float>
        {
            { 0, 1f }, { 1, 0.8f }, { 2, 0.66f }, { 3, 0.57f }, { 4, 0.5f }
        };
    }
}
