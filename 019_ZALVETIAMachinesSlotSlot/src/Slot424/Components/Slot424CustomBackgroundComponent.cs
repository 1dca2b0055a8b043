/*
 * Switches the reel background as the game state changes. ChangeBackground runs when the state
 * machine enters InitGame and MakeRequest, and ShowRegularBackground runs when free spins end.
 * Unsubscribe removes the same three handlers.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Components
{
    public class Slot424CustomBackgroundComponent : CustomBackgroundComponent
    {
        /// <summary>
        /// The defaults name the background node and its regular, free spin and respin states.
        /// </summary>
        public Slot424CustomBackgroundComponent(string backgroundId = "reel_bg_0", string regularBackground = "bg", string freeSpinBackground = "fs", string respinBackground = "rs") : base(backgroundId, regularBackground, freeSpinBackground, respinBackground)
        {

        }

        public override void Subscribe()
        {
            GameStateMachine.InitGame.ParamedEntering += ChangeBackground;
            GameStateMachine.MakeRequest.ParamedEntering += ChangeBackground; ;
            GameStateMachine.EndOfFreeSpins.Entered += ShowRegularBackground;
        }

        public override void Unsubscribe()
        {
            // Lets Unsubscribe run even if the state machine was never assigned, while Subscribe
            // has no such guard and needs it set.
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntering -= ChangeBackground;
                GameStateMachine.MakeRequest.ParamedEntering -= ChangeBackground;
                GameStateMachine.EndOfFreeSpins.Entered -= ShowRegularBackground;
            }
        }

        protected virtual void ShowRespinBackground()
        {

        }
    }
}
