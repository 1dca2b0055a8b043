/*
 * Switches the slot background as the game state machine moves. Entering InitGame or MakeRequest
 * calls ChangeBackground, and leaving EndOfFreeSpins restores the regular background. Subscribe
 * and Unsubscribe must attach and detach the same three handlers.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Components
{
    public class Slot450CustomBackgroundComponent : CustomBackgroundComponent
    {
        public Slot450CustomBackgroundComponent(string backgroundId = "slot_ctrl", string regularBackground = "bg", string freeSpinBackground = "fs", string respinBackground = "rs") : base(backgroundId, regularBackground, freeSpinBackground, respinBackground)
        {
        }

        public override void Subscribe()
        {
            GameStateMachine.InitGame.ParamedEntering += ChangeBackground;
            GameStateMachine.MakeRequest.ParamedEntering += ChangeBackground;
            GameStateMachine.EndOfFreeSpins.Exited += ShowRegularBackground;
        }

        public override void Unsubscribe()
        {
            // Unsubscribe can run when no state machine was ever assigned, so it returns early
            // instead of dereferencing null. Subscribe has no such guard.
            if (GameStateMachine == null)
            {
                return;
            }

            GameStateMachine.InitGame.ParamedEntering -= ChangeBackground;
            GameStateMachine.MakeRequest.ParamedEntering -= ChangeBackground;
            GameStateMachine.EndOfFreeSpins.Exited -= ShowRegularBackground;
        }
    }
}
