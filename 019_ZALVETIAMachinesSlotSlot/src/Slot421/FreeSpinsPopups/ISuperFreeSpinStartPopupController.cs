using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.FreeSpinsPopups
{
    /// <summary>The popup that opens the machine's super free spins.</summary>
    public interface ISuperFreeSpinStartPopupController
    {
        Task ShowPopupAsync(CancellationToken token);
    }
}
