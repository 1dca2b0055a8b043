using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.Footer.WinAmount
{
    /// <summary>
    /// Footer win amount formator.
    /// </summary>
    public interface IFooterWinAmountController
    {
        /// <summary>
        /// Current value of win amount.
        /// </summary>
        long CurrentWinAmount { get; }

        /// <summary>
        /// Change win amount with animation.
        /// </summary>
        /// <param name="winAmount">Win amount.</param>
        /// <param name="animDuration">Animation duration.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Task of execution.</returns>
        Task SetAmountAsync(long winAmount, int animDuration, CancellationToken token);

        /// <summary>
        /// Instant set win amount.
        /// </summary>
        /// <param name="winAmount">Win amount.</param>
        void SetAmount(long winAmount);

        /// <summary>
        /// Reset win amount.
        /// </summary>
        void Reset();
    }
}
