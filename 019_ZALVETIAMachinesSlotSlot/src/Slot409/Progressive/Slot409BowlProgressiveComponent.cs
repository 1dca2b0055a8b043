/*
 * Hooks the bowl progress controller's SetProgress to the game state machine's InitGame entry, so
 * the panel shows the stored progress as the game starts, and detaches it on unsubscribe.
 */
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Progressive
{
    /// <summary>
    /// Shows the bowl's progress as the game starts.
    /// </summary>
    public class Slot409BowlProgressiveComponent : SlotComponent
    {
        private readonly Slot409BowlProgressiveController _controller;

        public Slot409BowlProgressiveComponent(Slot409BowlProgressiveController controller)
        {
            _controller = controller;
        }

        public override void Subscribe()
        {
            GameStateMachine.InitGame.Entered += _controller.SetProgress;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                // The same method group is removed; delegates match by target and method, so this
                // detaches the handler added in Subscribe.
                GameStateMachine.InitGame.Entered -= _controller.SetProgress;
            }
        }
    }
}
