namespace ZALVETIA.Machines.Slot.Slot.Slot134
{
    /// <summary>
    /// Machine 134's icons and wheel: its scatter (1), wild (2, which its substitute and sticky wilds play) and wheel
    /// of fortune icon (14, the mini game its wheel plays), and the wheel's sectors (16); all as machine 177, which
    /// stands on 134's wheel and wild, has them (invented for 134, as no file gives its own).
    /// </summary>
    public static class Slot134Constants
    {
        public const int ScatterIconId = 1;
        public const int WildIconId = 2;
        public const int WheelOfFortuneIconId = 14;
        public const int SectorsCount = 16;
    }
}
