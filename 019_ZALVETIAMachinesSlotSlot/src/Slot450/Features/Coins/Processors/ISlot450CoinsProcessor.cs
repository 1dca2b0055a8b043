/*
 * Coin processing contract: a general pass whose free-spin flag defaults to false, and a separate
 * static-coin pass.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Processors
{
    public interface ISlot450CoinsProcessor
    {
        Task ProcessCoinsAsync(CancellationToken token, bool isFreeSpin = false);
        Task ProcessStaticCoinsAsync(CancellationToken token);
    }
}
