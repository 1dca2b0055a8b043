using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers
{
    /// <summary>
    /// The popup that opens a machine's free spins (or tells of more won), as its module registers it.
    /// </summary>
    public interface IFreeSpinStartPopupController
    {
        /// <summary>Shows the popup; done when it has closed.</summary>
        Task ShowPopupAsync(CancellationToken token);
    }
}
