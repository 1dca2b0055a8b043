using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.Footer
{
    /// <summary>
    /// The footer's total win of a feature (free spins, re-spins) as the machines' workers count it up: the total
    /// shown so far, and its digits rolled up to a new amount.
    /// </summary>
    public interface IFooterFreeSpinsTotalWinController
    {
        long CurrentTotalWin { get; set; }

        void ResetCurrentTotalWin();

        void StartDigitAnimation(long amount);

        Task StartDigitAnimationAsync(long amount, CancellationToken token);

        Task StartDigitAnimationAsync(long amount, CancellationToken token, int duration);
    }
}
