/*
 * Takes a snapshot of the process's thread pool and reports how many worker and completion-port
 * threads are in use. GetCurrentState reads the pool's counters and builds a ThreadingState from
 * them, which prints them on one line for the logs.
 */
using System.Threading;

namespace Slots.Common.Utils
{
    /// <summary>
    /// The state of the process's thread pool, for diagnostics.
    /// </summary>
    public static class ThreadingManager
    {
        public static ThreadingState GetCurrentState()
        {
            ThreadPool.GetAvailableThreads(out int workers, out int ports);
            ThreadPool.GetMaxThreads(out int maxWorkers, out int maxPorts);
            // The busy count is the maximum minus the available count; for example, 32767 maximum
            // workers with 32760 available gives 7 busy. Each counter is read by its own call, so
            // together they are not one atomic snapshot.
            return new ThreadingState(ThreadPool.ThreadCount, ThreadPool.PendingWorkItemCount, maxWorkers - workers, maxPorts - ports);
        }

        public sealed class ThreadingState
        {
            public readonly int ThreadCount;
            public readonly long PendingWorkItems;
            public readonly int BusyWorkers;
            public readonly int BusyCompletionPorts;

            public ThreadingState(int threadCount, long pendingWorkItems, int busyWorkers, int busyCompletionPorts)
            {
                ThreadCount = threadCount;
                PendingWorkItems = pendingWorkItems;
                BusyWorkers = busyWorkers;
                BusyCompletionPorts = busyCompletionPorts;
            }

            public override string ToString()
            {
                return $"Threads: {ThreadCount}, pending work items: {PendingWorkItems}, busy workers: {BusyWorkers}, busy completion ports: {BusyCompletionPorts}";
            }
        }
    }
}
