/*
 * Declares a re-spins counter's controls: show (optionally as a restore), hide, set its value, and
 * an awaitable extra-spins-won play.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator
{
    public interface ICustomReSpinsIndicatorController
    {
        void ShowIndicator(bool isRestore);
        void HideIndicator();
        void UpdateIndicator(int value);
        /// <summary>
        /// The only awaitable member here; the token lets callers cancel the play.
        /// </summary>
        Task PlayExtraSpinsWonAsync(CancellationToken token);
    }
}
