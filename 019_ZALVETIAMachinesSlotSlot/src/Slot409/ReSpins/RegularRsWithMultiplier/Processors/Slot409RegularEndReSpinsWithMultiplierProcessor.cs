/*
 * Ends a re-spins round with multipliers. It starts the shared end flow of
 * Slot409RegularRsInternalProcessor, clears the multiplier sticky icons, and returns the end
 * flow's task for the caller to await.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularRsWithMultiplier.Processors
{
    internal class Slot409RegularEndReSpinsWithMultiplierProcessor : IEndReSpinsProcessor
    {
        private readonly Slot409StickyIconsMultiplierController _stickyIconsMultiplierController;
        private readonly Slot409RegularRsInternalProcessor _regularRsInternalProcessor;

        public string ReSpinsType { get; }

        public Slot409RegularEndReSpinsWithMultiplierProcessor(
            string reSpinsType, 
            Slot409StickyIconsMultiplierController stickyIconsMultiplierController,
            Slot409RegularRsInternalProcessor regularRsInternalProcessor)
        {
            _stickyIconsMultiplierController = stickyIconsMultiplierController;
            _regularRsInternalProcessor = regularRsInternalProcessor;
            
            ReSpinsType = reSpinsType;
        }

        public Task ProcessAsync(CancellationToken token)
        {
            // EndRsProcessAsync runs synchronously until its first await that does not finish at
            // once. RemoveAll then runs while the rest of the end flow is still pending.
            var task = _regularRsInternalProcessor.EndRsProcessAsync(token);
            _stickyIconsMultiplierController.RemoveAll();
            return task;
        }
    }
}
