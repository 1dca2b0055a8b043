using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot197
{
    /// <summary>
    /// The machine's icons and engines. The engines follow its slot params (the main grid, then one engine a row);
    /// the icon ids are invented (no file gives them) around the ones its files name: 2 its wild, 14 the re-spins'
    /// empty cell, 15 the server's ice cream that the client draws as one of its ice creams.
    /// </summary>
    internal static class Slot197Constants
    {
        /// <summary>The icons of the regular game (invented: 0 to 13).</summary>
        public static readonly IList<int> NormalIconIds = Enumerable.Range(0, 14).ToList();

        /// <summary>The ice creams the client draws (invented: 16 to 19).</summary>
        public static readonly IList<int> IcecreamIconIds = Enumerable.Range(16, 4).ToList();

        /// <summary>The icons that start the re-spins' rows as ice creams: the server's ice cream and the drawn ones.</summary>
        public static readonly IList<int> SpecialIconIds = new[] { 15 }.Concat(IcecreamIconIds).ToList();

        /// <summary>The icons the regular game never shows: the re-spins' empty cell and the server's ice cream.</summary>
        public static readonly IList<int> NotUsedIconIds = new[] { 14, 15 };

        /// <summary>The re-spins' engines, one a row.</summary>
        public static readonly IReadOnlyList<int> RespinEngineIndexes = new[] { 1, 2, 3, 4 };
    }
}
