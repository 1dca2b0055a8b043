/*
 * Restores the pots' progression at game start by calling the pot controller's InitializeStates
 * once. The work is synchronous, so the returned task is already complete and the token is not
 * used.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots.Workers;

using System.Threading;
using System.Threading.Tasks;
using Shared.Slot.WorkersInfra.Workers;

public class Slot414ProgressionRestoreWorker : IWorker
{
    private ISlot414PotController _potController;

    public Slot414ProgressionRestoreWorker(ISlot414PotController potController)
    {
        _potController = potController;
    }

    public Task DoWorkAsync(CancellationToken token)
    {
        _potController.InitializeStates();
        return Task.CompletedTask;
    }
}
