/*
 * At the start of free spins, switches the custom background to free spins and sets the bowl named
 * InstantWinBowl to its max state. All of this work is synchronous, so it returns an already
 * completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot424.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Workers
{
    public class Slot424BeginFreeSpinsWorker : IWorker
    {
        private readonly Slot424CustomBackgroundController _backgroundController;
        private readonly BowlsController _bowlController;

        public Slot424BeginFreeSpinsWorker(
            Slot424CustomBackgroundController backgroundController,
            BowlsController bowlController)
        {
            _backgroundController = backgroundController;
            _bowlController = bowlController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _backgroundController.ToFreeSpins();
            // This bowl name must match the one that Slot424EndFreeSpinsWorker resets and whose
            // milestones it clears.
            _bowlController.SetToMaxState("InstantWinBowl");
            return Task.CompletedTask;
        }
    }
}
