using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot190
{
    /// <summary>
    /// Machine 190's constants as the machines built on its re-spins read them (212's builder and re-spins): the
    /// re-spins' engines, one a row after the main grid, and the scatter icon (both as 212's parameters lay them out).
    /// </summary>
    public static class Slot190Constants
    {
        public const int ScatterIconIndex = 1;

        public static readonly IReadOnlyList<int> RespinEngineIndexes = new[] { 1, 2, 3 };
    }
}
