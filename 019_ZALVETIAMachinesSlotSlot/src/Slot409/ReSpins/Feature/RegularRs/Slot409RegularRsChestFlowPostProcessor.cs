/*
 * Chest post-processing step for regular re-spins that does nothing: it returns an already
 * completed task and never touches the chest.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs
{
    public class Slot409RegularRsChestFlowPostProcessor : ISlot409ChestFlowPostProcessor
    {
        public Task PostProcessAsync(Slot409StickyIconUiControl chest, CancellationToken token) =>
            Task.CompletedTask;
    }
}
