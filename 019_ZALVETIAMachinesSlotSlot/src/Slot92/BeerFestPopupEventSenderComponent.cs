/*
 * Adds one hook to the base popup event sender: on entering the end-of-free-spins state, a
 * negative free spin mode id is raised to 0.
 */
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot92
{
    internal class BeerFestPopupEventSenderComponent : PopupEventSenderComponent
    {
        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.EndOfFreeSpins.ParamedEntering += EndOfFreeSpinsOnParamedEntering;
        }

        private void EndOfFreeSpinsOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            // Reads the mode from the incoming response but writes to the state's CurrentResponse.
            // With 0, BeerFestUtils.GetFreeSpinsType reports Ordinary instead of None when free
            // spins remain.
            if (current.freeSpinModeId < 0)
            {
                GameStateMachine.EndOfFreeSpins.CurrentResponse.freeSpinModeId = 0;
            }
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();

            // Guards teardown while GameStateMachine is null. Subscribe has no such check and
            // assumes the state machine is present.
            if (GameStateMachine != null)
            {
                GameStateMachine.EndOfFreeSpins.ParamedEntering -= EndOfFreeSpinsOnParamedEntering;
            }
        }
    }
}
