/*
 * Mirrors the panel controller's members one for one, and the panel forwards to it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    /// <summary>
    /// The spin progress meter's scene control.
    /// </summary>
    public interface ISlot376SpinProgressUiControl
    {
        Task UpdateProgressAsync(int progress, bool isBetChanged, CancellationToken cancellationToken);

        void SetEnabled(bool isEnabled);

        /// <summary>
        /// size is a bar length, such as 10, 15 or 20.
        /// </summary>
        Task ChangeProgressBarSize(int size, CancellationToken token);

        void ResetProgressSize();

        void HideProgressBar();
    }
}
