/*
 * Worker that plays the character's "throw" animation and completes when the controller's awaited
 * event finishes or the token cancels.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Character.Workers
{
    public class Slot450CharacterWinWheelWorker : IWorker
    {
        private readonly Slot450CharacterController _characterController;

        public Slot450CharacterWinWheelWorker(Slot450CharacterController characterController)
        {
            _characterController = characterController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // The controller's task is returned directly, so it completes at once when the
            // character node is missing or disposed.
            return _characterController.StartWinWheelAnimationAsync(token);
        }
    }
}
