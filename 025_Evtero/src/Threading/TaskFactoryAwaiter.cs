/*
 * Awaiter that always suspends and resumes by starting the continuation through
 * Task.Factory.StartNew with the description's options and scheduler and no cancellation;
 * GetResult returns nothing.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Threading;

namespace Evtero.Threading
{
    public struct TaskFactoryAwaiter : INotifyCompletion
    {
        private readonly TaskFactoryAwaiterDescription _description;

        public TaskFactoryAwaiter(TaskFactoryAwaiterDescription description) => _description = description;

        public bool IsCompleted => false;

        public void OnCompleted(System.Action action) => 
            Task.Factory.StartNew(action, CancellationToken.None, _description.Options, _description.TaskScheduler);

        public void GetResult()
        {
        }
    }
}
