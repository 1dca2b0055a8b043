/*
 * Wraps instant-win processing in two events: Triggered is sent before the processor runs and
 * Finished after it completes.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Workers
{
    public class Slot424InstantWinWorker : IWorker
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly Slot424InstantWinProcessor _instantWinProcessor;

        public Slot424InstantWinWorker(
            IEventAggregator eventAggregator,
            Slot424InstantWinProcessor instantWinProcessor)
        {
            _eventAggregator = eventAggregator;
            _instantWinProcessor = instantWinProcessor;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            _eventAggregator.SendMessage<InstantWinEvents.Triggered>();
            await _instantWinProcessor.ProcessAsync(token);
            // Finished is sent only when ProcessAsync completes normally. If it throws or is
            // cancelled, listeners get Triggered without a matching Finished.
            _eventAggregator.SendMessage<InstantWinEvents.Finished>();
        }
    }
}
