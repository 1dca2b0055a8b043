using System.Linq;
using ZALVETIA.Machines.Slot.SlotMarket;
using ReelsEngine.BaseGame.ReelNetAPI;
using XLog;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot163
{
    /// <summary>
    /// Machine 163's requests to the server that its bonus start, chest and monster book share (the slot market's): the
    /// game's state, told to the chests (and its book's page when it changed), a card's collect; and what the book
    /// tells them: whether the gems buy a card of its page, and each chest's top bonus prize.
    /// </summary>
    public class Slot163RequestHelperComponent : BaseSlotMarketRequestHelperComponent
    {
        private static readonly Logger Log = LogManager.Default.GetLogger<Slot163RequestHelperComponent>();

        public Slot163RequestHelperComponent() : base(Log)
        {
        }

        /// <summary>Whether an unbought card of the book's page costs no more than the gems.</summary>
        public override bool IsEnoughGemsToBuyCard(int gemsCount)
        {
            var book = LastStartGame?.SpinResponse?.GetBookFeature();
            if (book == null || book.currentPage >= book.pages.Count)
                return false;
            var page = book.pages[book.currentPage];
            return page.cardPrices.Where((price, card) => !page.selectedCardIndexes.Contains(card)).Any(price => price <= gemsCount);
        }

        /// <summary>The chest's top bonus prize the response's book page tells (0 where it tells none).</summary>
        public int GetMaxChestPrize(SpinResponse response, int chestIndex)
        {
            var book = response.GetBookFeature();
            if (book.currentPage >= book.pages.Count)
                return 0;
            var prizes = book.pages[book.currentPage].maxBonusPrizes;
            return chestIndex < prizes.Count ? prizes[chestIndex] : 0;
        }

        /// <summary>The chest's top bonus prize the last state tells.</summary>
        public int GetMaxChestPrize(int chestIndex)
        {
            return LastStartGame?.SpinResponse == null ? 0 : GetMaxChestPrize(LastStartGame.SpinResponse, chestIndex);
        }

        protected override void OnStartGameReceived(StartGameResponse startGame)
        {
            var previousPage = _bookPage;
            var book = startGame.SpinResponse.GetBookFeature();
            _bookPage = book.currentPage;
            MachineEnvironment.EventAggregator.SendMessage(new Slot163Events.StartGameReceived(startGame));
            if (previousPage != _bookPage && _bookPage < book.pages.Count)
                MachineEnvironment.EventAggregator.SendMessage(new Slot163Events.BookPageChanged(book.pages[_bookPage]));
        }

        private int _bookPage;

        public override void Initialize()
        {
            base.Initialize();
            _bookPage = LastStartGame?.SpinResponse?.GetBookFeature().currentPage ?? 0;
        }
    }
}
