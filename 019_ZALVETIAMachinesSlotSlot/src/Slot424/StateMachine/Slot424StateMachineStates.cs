/*
 * Names the extra Slot424 state used by its state machine behavior.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot424.StateMachine
{
    public class Slot424StateMachineStates
    {
        public const string InstantWinState = "InstantWinState";
    }
}
