using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs
{
    /// <summary>
    /// The re-spins' chests' flow: at the re-spins' start and after each re-spin.
    /// </summary>
    public interface ISlot409RsChestFlowProcessor
    {
        Task ProcessAsync(CancellationToken token);

        Task BeginRsProcessAsync(CancellationToken token);
    }

    /// <summary>
    /// What a chest does once it has gathered its coins.
    /// </summary>
    public interface ISlot409ChestFlowPostProcessor
    {
        Task PostProcessAsync(Slot409StickyIconUiControl chest, CancellationToken token);
    }
}
