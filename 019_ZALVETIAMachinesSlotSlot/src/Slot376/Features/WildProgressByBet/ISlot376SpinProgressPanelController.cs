using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    /// <summary>
    /// What the progress controller asks of the spin progress meter.
    /// </summary>
    public interface ISlot376SpinProgressPanelController
    {
        Task UpdateProgressAsync(int progress, bool isBetChanged, CancellationToken token);

        void SetEnabled(bool isEnabled);

        Task ChangeProgressBarSize(int size, CancellationToken token);

        void ResetProgressSize();

        void HideProgressBar();
    }
}
