/*
 * Gives spin flow code one place to drive the Slot321 footer. It turns the spin controls on and
 * off through published events and moves win amounts into the footer win counter and the top coin
 * balance. Enable and disable go out as EnableFooterEvent and DisableFooterEvent, which
 * Slot321PortraitFooter listens for. The footer therefore changes state only when the publisher
 * delivers the message. Win values are read from the current spin response on each call.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Slot.Slot321.Footer.Events;
using Slots.Common;
using ZALVETIA.Machines.Shared.Slot.Coins;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.Footer
{
    public class Slot321FooterController
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly ISlotCoinsController _slotCoinsController;
        private readonly IFooterWinAmountController _footerWinAmountController;
        private readonly IFooterWinAmountCalculatorController _footerWinAmountCalculatorController;
        private readonly IEventPublisher _publisher;

        public Slot321FooterController(
            IResponseProvider<SpinResponse> responseProvider,
            IEventPublisher publisher,
            ISlotCoinsController slotCoinsController,
            IFooterWinAmountController footerWinAmountController,
            IFooterWinAmountCalculatorController footerWinAmountCalculatorController)
        {
            _responseProvider = responseProvider;
            _publisher = publisher;
            _slotCoinsController = slotCoinsController;
            _footerWinAmountController = footerWinAmountController;
            _footerWinAmountCalculatorController = footerWinAmountCalculatorController;
        }

        /// <summary>
        /// The result of SendMessageAsync is discarded, so this returns without waiting for the
        /// footer to handle the event.
        /// </summary>
        public void EnableSpin()
        {
            _publisher.SendMessageAsync<EnableFooterEvent>();
        }

        public void DisableSpin()
        {
            _publisher.SendMessageAsync<DisableFooterEvent>();
        }

        /// <summary>
        /// Zeroes the shown win through the win amount controller, while the add methods go through
        /// the calculator controller.
        /// </summary>
        public void Reset()
        {
            _footerWinAmountController.SetAmount(0);
        }

        /// <summary>
        /// Passes straight through to the calculator, so the returned task and its cancellation are
        /// the calculator's.
        /// </summary>
        public Task AddAmountAsync(long winAmount, int animDuration, CancellationToken token)
        {
            return _footerWinAmountCalculatorController.AddAmountAsync(winAmount, animDuration, token);
        }
        
        public void AddAmount(long winAmount)
        {
            _footerWinAmountCalculatorController.AddAmount(winAmount);
        }

        /// <summary>
        /// Credits the current response's win both to the top balance and to the footer win
        /// counter. Calling this together with UpdateTopBalance or AddAmount for the same response
        /// counts that win twice.
        /// </summary>
        public void UpdateBalance()
        {
            UpdateTopBalance();
            AddAmount(_responseProvider.Current.WinAmount);
        }

        /// <summary>
        /// Passes only the current spin's win amount, not a full balance, to the coins controller.
        /// </summary>
        public void UpdateTopBalance()
        {
            _slotCoinsController.UpdateBalance(_responseProvider.Current.WinAmount);
        }
    }
}
