using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot
{
    /// <summary>Shows the popups of all the won jackpots waiting in JackpotPopupDataQueue, one after another.</summary>
    public interface IJackpotPopupProcessor
    {
        Task ProcessAllJackpotPopupsAsync(CancellationToken token);
    }
}
