using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo
{
    /// <summary>Gives the footer's bet back to the player's bet as the free spins played at the average bet end (442's module runs it).</summary>
    public class ClearAverageBetWorker : IWorker
    {
        private readonly AverageBetInfoLogicComponent _component;

        public ClearAverageBetWorker(AverageBetInfoLogicComponent component)
        {
            _component = component;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _component.ClearAverageBet();
            return Task.CompletedTask;
        }
    }
}
