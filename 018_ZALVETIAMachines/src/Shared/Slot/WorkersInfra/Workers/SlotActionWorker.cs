using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;
using ZALVETIA.Machines.Slot.Actions;

namespace ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers
{
    /// <summary>Plays the slot animation its provider builds (a spin's start or stop, say); cancelled, the animation is brought to its end.</summary>
    public class SlotActionWorker : IWorker
    {
        private readonly IFramePulse _framePulse;
        private readonly ISlotActionProvider _slotActionProvider;

        public SlotActionWorker(IFramePulse framePulse, ISlotActionProvider slotActionProvider)
        {
            _framePulse = framePulse;
            _slotActionProvider = slotActionProvider;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            return _framePulse.StartActionSafeAsync(_slotActionProvider.GetAction(), token).WithCancellation(token);
        }
    }
}
