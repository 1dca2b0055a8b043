/*
 * Slot174 layout numbers as consts: 4 lines, 5 reels, 50 win lines and regular engine index 0.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot174
{
    public static class Slot174Constants
    {
        public const int LineCount = 4;
        public const int ReelCount = 5;
        public const int WinLinesCount = 50;
        public const int RegularEngineIndex = 0;
    }
}
