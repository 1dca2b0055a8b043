/*
 * These are fixed numbers for this slot: the jackpot count, the scatter icon id, line counts for
 * regular and free-spin play, engine indices and a maximum initial icon id.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot162
{
    internal class Slot162Constants
    {
        public const int JackpotsCount = 5;
        public const int ScatterIconId = 0;

        public const int RegularLineCount = 4;
        public const int FreeSpinLineCount = 7;

        public const int RegularEngineIndex = 0;
        public const int FreeSpinEngineIndex = 1;

        public const int MaxFakeInitialIconId = 15;
    }
}
