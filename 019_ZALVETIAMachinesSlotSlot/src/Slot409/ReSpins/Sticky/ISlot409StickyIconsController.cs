using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky
{
    /// <summary>
    /// Sticks the re-spins' icons the answer holds onto the grid, and takes them all off.
    /// </summary>
    public interface ISlot409StickyIconsController
    {
        Task StickAndSetUpIconsAsync(CancellationToken token);

        void RemoveAll();
    }
}
