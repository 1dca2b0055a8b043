/*
 * When run, sends a new message of type T through the event aggregator and returns an already
 * completed task. The cancellation token is not checked, so the message is sent even if the token
 * is cancelled.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Workers
{
	public class SendEventWorker<T> : IWorker where T : new()
	{
		private readonly IEventAggregator _eventAggregator;

		public SendEventWorker(IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
		}

		public Task DoWorkAsync(CancellationToken token)
		{
			_eventAggregator.SendMessage<T>();

			return Task.CompletedTask;
		}
	}
}
