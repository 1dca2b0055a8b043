/*
 * Checks how SymbolEnumerator turns strip values into symbols that span cells. A run of a symbol's
 * icon reads back as the symbol's ComplexIndex from one cell and -1 from the other, larger sizes
 * are matched before smaller ones, and a symbol two reels wide is placed on the win tapes only
 * where both reels agree. The third test also needs an Engine and an EntityCacheMappingSystem set
 * on the enumerator before the win tapes are given.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using Evtero.Platform.Null;
using ReelsEngine;
using ReelsEngine.EntityTools;
using ReelsEngine.Systems;

namespace Reels.Tests
{
    public class SymbolEnumeratorTests
    {
        [Fact]
        public void A_run_of_a_symbols_icon_on_the_strip_is_drawn_as_the_symbol_from_its_bottom_cell()
        {
            // The second test treats a Symbol's second argument as its size, so this symbol covers
            // two cells of icon 1.
            var tall = new Symbol(1, 2, 1);
            var enumerator = new SymbolEnumerator(1, 3, new List<Symbol> { tall }, reel => 0);

            // One reel, strip 1, 1, 5, 6 from the bottom up.
            enumerator.SetSpinedReels(new List<List<int>> { new List<int> { 1, 1, 5, 6 } });

            // The two 1s merge into one symbol: one cell reports -1 and the other the symbol
            // itself, so the symbol is counted once.
            Assert.Equal(-1, enumerator.GetNext(0, 0));
            Assert.Equal(tall.ComplexIndex, enumerator.GetNext(0, 1));
            Assert.Equal(5, enumerator.GetNext(0, 2));
            // The strip has four entries and index 7 yields 6, the entry at 7 mod 4 = 3, so
            // indices past the end wrap around.
            Assert.Equal(6, enumerator.GetNext(0, 7));
        }

        [Fact]
        public void The_largest_size_of_an_icon_is_tried_first()
        {
            var small = new Symbol(4, 2, 1);
            var large = new Symbol(4, 3, 1);
            var enumerator = new SymbolEnumerator(1, 3, new List<Symbol> { small, large }, reel => 0);

            // Three 4s fit the three-cell symbol, and it is expected here even though the two-cell
            // one is listed first.
            enumerator.SetSpinedReels(new List<List<int>> { new List<int> { 4, 4, 4 } });

            Assert.Equal(large.ComplexIndex, enumerator.GetNext(0, 2));
            // Guards the check above: if both symbols shared a ComplexIndex, that assertion would
            // pass whichever symbol was chosen.
            Assert.NotEqual(small.ComplexIndex, large.ComplexIndex);
        }

        [Fact]
        public void A_wide_win_symbol_stops_at_a_row_where_a_neighbouring_reel_holds_another_icon()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            var engine = new Engine(game, 25);
            var wide = new Symbol(1, 1, 2);
            // Reels 0 and 1 are given together in the last argument, the pair this wide symbol
            // spans.
            var enumerator = new SymbolEnumerator(2, 3, new List<Symbol> { wide }, reel => 0, new[] { new[] { 0, 1 } });
            enumerator.EntityCacheMappingSystem = new EntityCacheMappingSystem(engine, null, new EntityComponentCollection(engine));
            enumerator.SetSpinedReels(new List<List<int>> { new List<int> { 4, 5, 6 }, new List<int> { 6, 5, 4 } });

            // Reel 0 holds 1, 1, 5 from the top and reel 1 holds 1, 7, 5.
            enumerator.SetWinTapes(0, new[] { 1, 1, 5 });
            enumerator.SetWinTapes(1, new[] { 1, 7, 5 });
            for (var reel = 0; reel < 2; reel++)
                for (var line = 0; line < 3; line++)
                    enumerator.SetMappedWinIndex(reel, line, (uint)(10 - line));

            // In the top row both reels hold 1, so the wide symbol takes reel 0's cell and reel
            // 1's cell becomes -1. In the middle row reel 1 holds 7, so reel 0's 1 stays a plain
            // icon.
            Assert.Equal(new[] { wide.ComplexIndex, 1, 5 }, enumerator.WinTapes[0]);
            Assert.Equal(new[] { -1, 7, 5 }, enumerator.WinTapes[1]);
        }
    }
}
