using System.Collections.Generic;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>A slot market's book as the server tells it: the page unlocked and each page's cards.</summary>
    public class BookItem
    {
        public int currentPage;
        public List<BookPage> pages = new List<BookPage>();
    }

    /// <summary>
    /// A book's page: whether it is locked, each card's price in gems, the cards bought (their indexes, and in the
    /// same order the items they revealed) and the chests' top bonus prizes while the page is the current one.
    /// </summary>
    public class BookPage
    {
        public bool locked;
        public List<int> cardPrices = new List<int>();
        public List<int> selectedCardIndexes = new List<int>();
        public List<int> selectedCardIds = new List<int>();
        public List<int> maxBonusPrizes = new List<int>();
        /// <summary>A board game's fields, in their order (machine 200's board: the first page's).</summary>
        public List<BoardGameMessage> boardGameMessage = new List<BoardGameMessage>();
    }
}
