using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers
{
    /// <summary>
    /// The popup that tells of more free spins won during free spins, as its module registers it.
    /// </summary>
    public interface IFreeSpinReTriggerPopupController
    {
        /// <summary>Shows the popup; done when it has closed.</summary>
        Task ShowPopupAsync(CancellationToken token);
    }
}
