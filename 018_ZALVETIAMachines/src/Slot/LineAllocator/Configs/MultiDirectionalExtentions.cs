/*
 * Reads the reel and line coordinates from a two-element cell array, where index 0 holds the reel
 * and index 1 holds the line.
 */
namespace ZALVETIA.Machines.Slot.LineAllocator.Configs
{
    internal static class MultiDirectionalExtentions
    {
        private const int ReelPositionInArray = 0;
        private const int LinePositionInArray = 1;

        public static int GetReel(this int[] cell)
        {
            return cell[ReelPositionInArray];
        }

        public static int GetLine(this int[] cell)
        {
            return cell[LinePositionInArray];
        }
    }
}
