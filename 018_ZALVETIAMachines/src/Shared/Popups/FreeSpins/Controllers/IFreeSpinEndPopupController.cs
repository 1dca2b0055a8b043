using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers
{
    /// <summary>
    /// The popup that ends a machine's free spins, with their total win, as its module registers it.
    /// </summary>
    public interface IFreeSpinEndPopupController
    {
        /// <summary>Shows the popup; done when it has closed.</summary>
        Task ShowPopupAsync(CancellationToken token);
    }
}
