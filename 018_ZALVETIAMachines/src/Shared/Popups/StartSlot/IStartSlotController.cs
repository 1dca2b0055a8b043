using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Popups.StartSlot
{
    /// <summary>A step of the slot's start that a machine registers (a feature's choice, a popup): run once the slot has started.</summary>
    public interface IStartSlotController
    {
        Task StartAsync(CancellationToken token);
    }
}
