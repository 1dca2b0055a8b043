/*
 * Handles one regular re-spin. It runs the stop action through the frame pulse, then retrigger
 * handling, then sticking and setting up icons, then the chest flow. Each step is awaited before
 * the next starts, so a later step sees what the earlier ones left. An exception in any step skips
 * the ones after it.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using Evtero;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins.Processors
{
    internal class Slot409RegularReSpinsProcessor : IReSpinsProcessor
    {
        private readonly Slot409RegularRsRetriggerController _retriggerController;
        /// <summary>
        /// Any ISlot409RsChestFlowProcessor fits here; Slot409ConditionalRsChestFlowProcessor is
        /// one that chooses between the regular and from-free-spins flows on each call.
        /// </summary>
        private readonly ISlot409RsChestFlowProcessor _chestFlowProcessor;
        private readonly ISlot409StickyIconsController _stickyIconsController;
        private readonly ISlotActionProvider _stopActionProvider;
        private readonly IFramePulse _framePulse;

        public string ReSpinsType { get; }
        
        public Slot409RegularReSpinsProcessor(string reSpinsType,
            Slot409RegularRsRetriggerController retriggerController,
            ISlot409RsChestFlowProcessor chestFlowProcessor,
            ISlot409StickyIconsController stickyIconsController,
            ISlotActionProvider stopActionProvider,
            IFramePulse framePulse)
        {
            _retriggerController = retriggerController;
            _chestFlowProcessor = chestFlowProcessor;
            _stickyIconsController = stickyIconsController;
            _stopActionProvider = stopActionProvider;
            _framePulse = framePulse;
            ReSpinsType = reSpinsType;
        }
        
        public async Task ProcessAsync(CancellationToken token)
        {
            await _framePulse.StartActionSafeAsync(_stopActionProvider.GetAction(), token);
            
            // These three steps share the same token and run strictly one after another; none of
            // them runs in parallel with another.
            await _retriggerController.RetriggerProcessAsync(token);
            await _stickyIconsController.StickAndSetUpIconsAsync(token);
            await _chestFlowProcessor.ProcessAsync(token);
        }
    }
}
