/*
 * Coin award contract: one awaitable award step that the token can cancel.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Controllers
{
    public interface ISlot450CoinsAwardController
    {
        Task AwardCoinsAsync(CancellationToken token);
    }
}
