namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot231
{
    using System.Collections.Generic;

    public static class Slot231SharedConsts
    {
        /// <summary>
        /// The features each free spins mode plays with. Modes 1-3 are one feature each, as the picks game names
        /// them (1 multipliers, 2 tall wild, 3 random wild); the wheel's modes 4-7 are taken as their combinations in
        /// order (the pairs, then all three): the code names no more.
        /// </summary>
        public static readonly IReadOnlyDictionary<int, IList<FreeSpinsFeature>> FreeSpinsFreatures =
            new Dictionary<int, IList<FreeSpinsFeature>>
            {
                { 1, new[] { FreeSpinsFeature.fs_multipliers } },
                { 2, new[] { FreeSpinsFeature.fs_crazy_chip } },
                { 3, new[] { FreeSpinsFeature.fs_streaks } },
                { 4, new[] { FreeSpinsFeature.fs_multipliers, FreeSpinsFeature.fs_crazy_chip } },
                { 5, new[] { FreeSpinsFeature.fs_multipliers, FreeSpinsFeature.fs_streaks } },
                { 6, new[] { FreeSpinsFeature.fs_crazy_chip, FreeSpinsFeature.fs_streaks } },
                { 7, new[] { FreeSpinsFeature.fs_multipliers, FreeSpinsFeature.fs_crazy_chip, FreeSpinsFeature.fs_streaks } },
            };
    }
}
