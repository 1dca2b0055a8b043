using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers
{
    /// <summary>The popup of the first won jackpot waiting in JackpotPopupDataQueue; done when it has closed.</summary>
    public interface IJackpotPopupController
    {
        Task ShowPopupAsync(CancellationToken token);
    }
}
