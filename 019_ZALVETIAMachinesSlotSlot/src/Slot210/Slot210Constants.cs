namespace ZALVETIA.Machines.Slot.Slot.Slot210
{
    /// <summary>
    /// Slot210's reels and icon groups, as its respin component reads them. The values are invented: the
    /// short reels are the two-holes layout's first stops (its config's default stop order), icon 2 is the
    /// top half the component writes above a tall symbol.
    /// </summary>
    public static class Slot210Constants
    {
        public static readonly int[] ShortReels = { 1, 3 };

        public static readonly int[] TallIconsIds = { 3, 4 };

        public static readonly int[] LowIconIds = { 8, 9, 10, 11 };
    }
}
