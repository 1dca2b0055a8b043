/*
 * Adds a thread-binding call and exposes the bound thread's id, synchronization context and task
 * scheduler.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Evtero.Threading
{
	public interface IThreadEnvironment : IMarshaller
	{
		void AssignThread();

		int ManagedThreadId { get; }

		SynchronizationContext SynchronizationContext { get; }

		TaskScheduler TaskScheduler { get; }
	}
}
