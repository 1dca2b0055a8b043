using System;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Scene.Environments.EventStreams;

namespace ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers
{
    /// <summary>
    /// Runs its workers one after another, as CompositeSeriesWorker; a worker's failure (not a cancellation) is
    /// written to the slot's event stream before it goes on to the flow's error handling. The popup manager and the
    /// event aggregator are the machines' modules' arguments, kept for the workers' flow that shares them.
    /// </summary>
    public class CompositeSeriesWorkerWithEventStreamExceptionLogger : CompositeSeriesWorker, IWorker
    {
        private readonly SharedSlotEventStream _eventStream;

        public CompositeSeriesWorkerWithEventStreamExceptionLogger(SharedSlotEventStream eventStream,
            IMachineOpenPopupManager popupManager, IEventAggregator eventAggregator, params IWorker[] workers)
            : base(workers)
        {
            _eventStream = eventStream;
        }

        public new async Task DoWorkAsync(CancellationToken token)
        {
            try
            {
                await base.DoWorkAsync(token);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                _eventStream.TrackError(nameof(CompositeSeriesWorkerWithEventStreamExceptionLogger), exception);
                throw;
            }
        }
    }
}
