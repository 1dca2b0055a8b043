using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers
{
    /// <summary>One step of a slot's feature flow (a popup, an animation, a request), run when its turn comes.</summary>
    public interface IWorker
    {
        Task DoWorkAsync(CancellationToken token);
    }
}
