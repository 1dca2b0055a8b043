/*
 * Also shows the free-spins background while the FreeSpinRecovery state is entering, so a resumed
 * free-spins session gets it. Unsubscribe detaches this before the base teardown.
 */
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot151
{
    internal class Slot151FreeSpinsBackgroundComponent : AdditionalFreeSpinsBgComponent
    {
        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.FreeSpinRecovery.Entering += ShowFreeSpinsBg;
        }

        public override void Unsubscribe()
        {
            GameStateMachine.FreeSpinRecovery.Entering -= ShowFreeSpinsBg;
            base.Unsubscribe();
        }
    }
}
