/*
 * Jackpot constants: two string identifiers plus int and double values; being const, they are
 * compiled into each caller, so changing one needs callers rebuilt.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot
{
    public static class Constants
    {
        public const string TextHolder = "text";
        public const int CountingTime = 30000;
        public const int WinningJackpotCountingTime = 2000;
        public const int JackpotAnimationAdditionalDuration = 500;
        public const double DoNotCountUntil = 100d;
        public const double CountingDelta = 1000d;
        public const string JackpotDarknessHolder = "jackpot_darkness";
    }
}
