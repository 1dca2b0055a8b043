using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers
{
    /// <summary>The popup of one won jackpot, by its id and the amount won; done when it has closed.</summary>
    public interface IJackpotPopupDataController
    {
        Task ShowJackpotPopupAsync(int jackpotId, long amount, CancellationToken token);
    }
}
