using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot261.SpinProgress
{
    /// <summary>The spin progress' bar, whose length the player chooses (343's hive popup, 376's length popup).</summary>
    public interface ISlot261SpinProgressController
    {
        Task ChangeProgressBarSizeAsync(int size, CancellationToken token);
    }
}
