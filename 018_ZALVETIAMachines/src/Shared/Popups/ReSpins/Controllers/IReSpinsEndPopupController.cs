using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers
{
    /// <summary>
    /// The popup that ends a machine's re-spins, with their win, as its module registers it.
    /// </summary>
    public interface IReSpinsEndPopupController
    {
        /// <summary>Shows the popup; done when it has closed.</summary>
        Task ShowPopupAsync(CancellationToken token);
    }
}
