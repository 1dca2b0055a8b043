using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot101
{
    /// <summary>
    /// Machine 101's icons as its parameters, enumerator and footer name them. Read from its files: the win lines' wild,
    /// 16, whose static overlay is 23, the stacked wild's pieces 19 to 22 and the mystery icons 14 and 15 that hold the
    /// footer's deceleration; the other ids (its high icons 4 and 5, the second and the stacked wild, the low icons) are
    /// invented.
    /// </summary>
    internal static class Slot101Constants
    {
        public const int H4 = 4;
        public const int H5 = 5;
        public const int W1 = 16;
        public const int W2 = 17;
        public const int WS = 18;

        public static readonly List<int> LowIcons = new List<int> { 6, 7, 8, 9, 10, 11, 12, 13 };

        public static readonly List<int> MysteryIconIds = new List<int> { 14, 15 };
    }
}
