using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ZALVETIA.Machines.Core.Icons;

namespace Reels.Tests
{
    public class LongIconEnumeratorTests
    {
        /// <summary>One reel of three lines whose win cells, lines 0 to 2 from the top, are indices 4, 3 and 2, each showing icon 8.</summary>
        private static LongIconEnumerator Enumerator(List<List<int>> spinTape, params IconDescr[] longIcons)
        {
            var enumerator = new LongIconEnumerator(1, 3, longIcons.ToList());
            enumerator.SetSpinedReels(spinTape);
            enumerator.SetWinTapes(0, new[] { 8, 8, 8 });
            return enumerator;
        }

        private static void StopOnTheWinCells(LongIconEnumerator enumerator)
        {
            for (var line = 0; line < 3; line++)
                enumerator.SetMappedWinIndex(0, line, (uint)(4 - line));
        }

        [Fact]
        public void A_shorter_long_icon_entering_below_the_win_cells_is_forced_on_its_own_cells_with_its_parts()
        {
            // Spin tape by index: 5, 1, then 6; icon 5 is two cells long, icon 7 (the longest) three.
            var enumerator = Enumerator(new List<List<int>> { new List<int> { 5 }, new List<int> { 1 }, new List<int> { 6 }, new List<int> { 6 } },
                new IconDescr(7, 3), new IconDescr(5, 2));
            StopOnTheWinCells(enumerator);

            // Icon 5 at index 0 takes index 1 too (part 1 on top); the win cell at 2 keeps its icon.
            Assert.Equal(new[] { 502, 501, 8 }, new[] { enumerator.GetNext(0, 0), enumerator.GetNext(0, 1), enumerator.GetNext(0, 2) });
        }

        [Fact]
        public void A_win_cell_on_a_plain_icon_of_the_initial_reels_leaves_the_icons_below_it()
        {
            // Initial reels 1, 2, 3 from the top: indices 0, 1, 2 show 3, 2, 1.
            var enumerator = Enumerator(new List<List<int>> { new List<int> { 4 }, new List<int> { 5 }, new List<int> { 6 }, new List<int> { 7 } },
                new IconDescr(9, 2));
            enumerator.SetInitialReels(new List<List<int>> { new List<int> { 1 }, new List<int> { 2 }, new List<int> { 3 } });
            StopOnTheWinCells(enumerator);

            Assert.Equal(new[] { 3, 2 }, new[] { enumerator.GetNext(0, 0), enumerator.GetNext(0, 1) });
        }
    }
}
