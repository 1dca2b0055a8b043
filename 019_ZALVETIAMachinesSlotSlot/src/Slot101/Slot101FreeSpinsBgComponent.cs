using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot101
{
    /// <summary>
    /// Machine 101's free spins background: the slot's one, shown as free spins begin and hidden as they end, and shown
    /// at once when a game is restored in its free spins.
    /// </summary>
    internal class Slot101FreeSpinsBgComponent : AdditionalFreeSpinsBgComponent
    {
        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.FreeSpinRecovery.Entering += ShowFreeSpinsBg;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.FreeSpinRecovery.Entering -= ShowFreeSpinsBg;
            }
            base.Unsubscribe();
        }
    }
}
