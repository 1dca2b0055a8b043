using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers
{
    /// <summary>Starts its workers together and is done when all of them are.</summary>
    public class CompositeParallelWorker : IWorker
    {
        private readonly IWorker[] _workers;

        public CompositeParallelWorker(params IWorker[] workers)
        {
            _workers = workers;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            return Task.WhenAll(_workers.Select(worker => worker.DoWorkAsync(token)));
        }
    }
}
