using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers
{
    /// <summary>
    /// The popup that opens a machine's re-spins, as its module registers it (one closing structure or the machine's own).
    /// </summary>
    public interface IReSpinsStartPopupController
    {
        /// <summary>Shows the popup; done when it has closed.</summary>
        Task ShowPopupAsync(CancellationToken token);
    }
}
