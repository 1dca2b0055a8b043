using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.Footer.WinAmount
{
    /// <summary>
    /// Adds a win to the amount the footer shows (a feature's prize, a re-spin's win counted into the round's).
    /// </summary>
    public interface IFooterWinAmountCalculatorController
    {
        /// <summary>Adds the win at once.</summary>
        void AddAmount(long winAmount);

        /// <summary>Counts the shown amount up by the win over animDuration milliseconds.</summary>
        Task AddAmountAsync(long winAmount, int animDuration, CancellationToken token);
    }
}
