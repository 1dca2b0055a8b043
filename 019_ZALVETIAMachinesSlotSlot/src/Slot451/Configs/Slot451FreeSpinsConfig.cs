/*
 * Integer ids for free spin modes, one per colour combination: single colours 0 to 2, colour pairs
 * 3 to 5, all three 6.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Configs
{
    public class Slot451FreeSpinsConfig
    {
        public const int BlueFreeSpinsModeId = 0;
        
        public const int YellowFreeSpinsModeId = 1;

        public const int RedFreeSpinsModeId = 2;
        
        public const int BlueYellowFreeSpinsModeId = 3;
        
        public const int BlueRedFreeSpinsModeId = 4;
        
        public const int YellowRedFreeSpinsModeId = 5;
        
        public const int BlueRedYellowFreeSpinsModeId = 6;

        /// <summary>
        /// Unlike the constants, this is filled from the "FreeSpinsConfig" JSON section.
        /// </summary>
        public int WinBoxAnimationDelay { get; set; }
    }
}
