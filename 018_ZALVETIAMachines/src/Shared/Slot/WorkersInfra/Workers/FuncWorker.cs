using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers
{
    /// <summary>A worker whose work is a call on a part it is given (as 442's module resets its meter).</summary>
    public class FuncWorker<T> : IWorker
    {
        private readonly T _target;
        private readonly Func<T, CancellationToken, Task> _work;

        public FuncWorker(T target, Func<T, CancellationToken, Task> work)
        {
            _target = target;
            _work = work;
        }

        public Task DoWorkAsync(CancellationToken token) => _work(_target, token);
    }
}
