/*
 * Pot contract with two synchronous state methods and one awaitable hit step that the token can
 * cancel.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots
{
    public interface ISlot414PotController
    {
        void InitializeStates();
        void ResetStates();
        Task GetHitActionAsync(CancellationToken token);
    }
}
