namespace ZALVETIA.Machines.Slot.Slot.Slot178
{
    /// <summary>
    /// The icons that stand in for the re-spins' icon 28 on the last re-spin: the first reel's range
    /// and the other reels' low icons (ids invented; no file gives them).
    /// </summary>
    internal static class Slot178Constants
    {
        public static readonly int[] FirstReelIconIds = { 2, 3, 4, 5, 6 };

        public static readonly int[] LowIconIds = { 7, 8, 9, 10, 11 };

        /// <summary>The scatter mini games whose pick is the feature selection (invented).</summary>
        public static readonly int[] SelectScatterMiniGameIds = { 2 };
    }
}
