/*
 * Worker step that unlocks the Slot321 footer by having the controller publish an enable event. It
 * finishes synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.Footer.Workers
{
    internal class Slot321FooterEnablerWorker : IWorker
    {
        private readonly Slot321FooterController _footerController;

        public Slot321FooterEnablerWorker(Slot321FooterController footerController)
        {
            _footerController = footerController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // Cancellation is checked only before sending, so a token cancelled earlier throws and
            // no event is sent.
            token.ThrowIfCancellationRequested();
            _footerController.EnableSpin();
            return Task.CompletedTask;
        }
    }
}
