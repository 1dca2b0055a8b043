using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers
{
    /// <summary>Runs its workers one after another, each once the one before has finished.</summary>
    public class CompositeSeriesWorker : IWorker
    {
        private readonly IWorker[] _workers;

        public CompositeSeriesWorker(params IWorker[] workers)
        {
            _workers = workers;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            foreach (var worker in _workers)
            {
                token.ThrowIfCancellationRequested();
                await worker.DoWorkAsync(token);
            }
        }
    }
}
