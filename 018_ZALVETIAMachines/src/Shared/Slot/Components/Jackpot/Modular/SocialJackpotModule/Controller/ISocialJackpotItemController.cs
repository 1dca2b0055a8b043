using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller
{
    /// <summary>The social jackpot's panel item: plays the win it shows (its amount) before the jackpot's popup opens.</summary>
    public interface ISocialJackpotItemController
    {
        Task PlayCurrentWinAsync(long winAmount, CancellationToken token);
    }
}
