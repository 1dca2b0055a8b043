/*
 * Switches the slot's background by attaching base-class handlers to game state machine
 * transitions. ChangeBackground runs when the InitGame and MakeRequest states are entered with
 * parameters, and ShowRegularBackground runs when EndOfFreeSpins is entered. The constructor only
 * passes default ids to the base component.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Components
{
    public class Slot455CustomBackgroundComponent : CustomBackgroundComponent
    {
        public Slot455CustomBackgroundComponent(
            string backgroundId = "slot_ctrl", 
            string regularBackground = "bg",
            string freeSpinBackground = "fs", 
            string respinBackground = "rs") : base(backgroundId, regularBackground, 
            freeSpinBackground, respinBackground)
        {
        }

        /// <summary>
        /// Needs GameStateMachine to be set, because unlike Unsubscribe it has no null check. Every
        /// handler added here must also be removed in Unsubscribe.
        /// </summary>
        public override void Subscribe()
        {
            GameStateMachine.InitGame.ParamedEntering += ChangeBackground;
            
            GameStateMachine.MakeRequest.ParamedEntering += ChangeBackground;
            
            GameStateMachine.EndOfFreeSpins.Entered += ShowRegularBackground;
        }

        public override void Unsubscribe()
        {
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
