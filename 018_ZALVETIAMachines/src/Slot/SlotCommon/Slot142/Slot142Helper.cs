/*
 * Collects the fixed constants for slot 142: the regular engine index, three lines by five reels,
 * the jackpot count, ids for bonus and scatter icons with their wild and substitute variants, and
 * a start and end id for wild icons.
 */
namespace ZALVETIA.Machines.Slot.SlotCommon.Slot142
{
    internal static class Slot142Helper
    {  
        public const int RegularEngineIndex = 0;

        public const int LineCount = 3;
        public const int ReelCount = 5;
        
        public const int JackpotsCount = 4;

        public const int BonusIconId = 0;

        public const int ScatterIconId = 1;

        public const int BonusWildIconId = 13;

        public const int ScatterWildIconId = 14;

        public const int BonusWildSubstituteIconId = 25;

        public const int ScatterWildSubstituteIconId = 26;

        public const int WildIconsStartId = 15;

        public const int WildIconsEndId = 23;

        public const int WildIconsSubstituteId = 12;
    }
}
