using System.Collections.Generic;
using ReelsEngine;

namespace Reels.Tests
{
    public class SymbolEnumeratorTests
    {
        [Fact]
        public void A_run_of_a_symbols_icon_on_the_strip_is_drawn_as_the_symbol_from_its_bottom_cell()
        {
            var tall = new Symbol(1, 2, 1);
            var enumerator = new SymbolEnumerator(1, 3, new List<Symbol> { tall }, reel => 0);

            // One reel, strip 1, 1, 5, 6 from the bottom up.
            enumerator.SetSpinedReels(new List<List<int>> { new List<int> { 1, 1, 5, 6 } });

            Assert.Equal(-1, enumerator.GetNext(0, 0));
            Assert.Equal(tall.ComplexIndex, enumerator.GetNext(0, 1));
            Assert.Equal(5, enumerator.GetNext(0, 2));
            Assert.Equal(6, enumerator.GetNext(0, 7));
        }

        [Fact]
        public void The_largest_size_of_an_icon_is_tried_first()
        {
            var small = new Symbol(4, 2, 1);
            var large = new Symbol(4, 3, 1);
            var enumerator = new SymbolEnumerator(1, 3, new List<Symbol> { small, large }, reel => 0);

            enumerator.SetSpinedReels(new List<List<int>> { new List<int> { 4, 4, 4 } });

            Assert.Equal(large.ComplexIndex, enumerator.GetNext(0, 2));
            Assert.NotEqual(small.ComplexIndex, large.ComplexIndex);
        }
    }
}
