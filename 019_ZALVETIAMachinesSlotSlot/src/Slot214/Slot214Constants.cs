using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot214
{
    /// <summary>
    /// Machine 214's keys and icons: its wild features' condition keys and the icons that bring its panels' progress
    /// (keys and ids invented, as no file gives them).
    /// </summary>
    internal static class Slot214Constants
    {
        public const string RandomWildActive = "Slot214RandomWildActive";
        public const string WalkingWildActive = "Slot214WalkingWildActive";

        public static readonly List<int> ProgressiveIconIds = new List<int> { 23, 24, 25 };
    }
}
