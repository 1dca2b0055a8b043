using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo
{
    /// <summary>Applies the average bet the last spin told (the machines' scatter steps run it where the spin tells one).</summary>
    public class ApplyAverageBetWorker : IWorker
    {
        private readonly AverageBetInfoLogicComponent _component;

        public ApplyAverageBetWorker(AverageBetInfoLogicComponent component)
        {
            _component = component;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _component.ApplyAverageBet();
            return Task.CompletedTask;
        }
    }
}
