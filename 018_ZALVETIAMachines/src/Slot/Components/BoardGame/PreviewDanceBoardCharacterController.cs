/*
 * Character controller for the preview board that skips animation. A move is done at once through
 * the synchronous MoveForward, and a win does nothing. Both methods return an already completed
 * task.
 */
using System.Threading.Tasks;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    public class PreviewDanceBoardCharacterController : DanceBoardCharacterControllerBase
    {
        public PreviewDanceBoardCharacterController(int id, AbstractNode characterObject, IDanceBoardMapController map, IDanceBoardConfig config, int currentPosition)
            : base(id, characterObject, map, config, currentPosition)
        {
        }

        public override Task MoveForwardAsync(int steps)
        {
            MoveForward(steps);
            return Task.CompletedTask;
        }

        public override Task WinAsync()
        {
            return Task.CompletedTask;
        }
    }
}
