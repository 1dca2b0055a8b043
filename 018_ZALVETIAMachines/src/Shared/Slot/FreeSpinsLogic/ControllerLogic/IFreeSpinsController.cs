/*
 * Four asynchronous free spins stages are declared: begin, retrigger, recovery and end, each
 * taking a cancellation token and returning a task the caller awaits.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.FreeSpinsLogic.ControllerLogic
{
    /// <summary>Plays the free spins feature's stages of a machine.</summary>
    public interface IFreeSpinsController
    {
        Task BeginFreeSpinsAsync(CancellationToken token);

        Task RetriggerFreeSpinsAsync(CancellationToken token);

        Task RecoveryFreeSpinsAsync(CancellationToken token);

        Task EndFreeSpinsAsync(CancellationToken token);
    }
}
