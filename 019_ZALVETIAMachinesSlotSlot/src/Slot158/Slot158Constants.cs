namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    /// <summary>
    /// Machine 158's engines and icons. Its seven engines (see Slot158SlotParams): 0 the base game's one field, 1-2 the
    /// free spins' two fields (mode 1), 3-6 their four fields (mode 2); the fields of modes 1 and 2 hold the fixed wilds.
    /// The icon sets (the base game's large icons, the free spins' fields' small ones) and the progress popup's mini game
    /// ids are invented: no file gives them.
    /// </summary>
    internal static class Slot158Constants
    {
        public static readonly int[] OneFieldsEngineIndexes = { 0 };

        public static readonly int[] TwoFieldsEngineIndexes = { 1, 2 };

        public static readonly int[] FourFieldsEngineIndexes = { 3, 4, 5, 6 };

        public static readonly int[] AllEnginesWithFixedWilds = { 1, 2, 3, 4, 5, 6 };

        /// <summary>The base game's icons: its sevens (1), wild (2) and the others to 12, and its progress icon (16, invented).</summary>
        public static readonly int[] LargeIconSet = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 16 };

        /// <summary>The free spins' fields' icons: its yellow sevens (13), wild (14) and the others (invented).</summary>
        public static readonly int[] SmallIconSet = { 13, 14, 15, 18, 19, 20, 21, 22, 23, 24, 25, 26 };

        /// <summary>The mini games the progress popup starts (invented).</summary>
        public static readonly int[] SupportedMiniGameIds = { 1, 2, 3 };
    }
}
