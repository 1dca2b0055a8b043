/*
 * Switches the slot background by attaching the inherited ChangeBackground handler to the entry of
 * the init-game and make-request states. It uses the default background ids that are passed to the
 * base constructor.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using static ZALVETIA.Machines.Shared.Utils;


namespace ZALVETIA.Machines.Slot.Slot.Slot442.Components
{
    public class Slot442CustomBackgroundComponent : CustomBackgroundComponent
    {
        public Slot442CustomBackgroundComponent(
            string backgroundId = "slot_ctrl",
            string regularBackground = "bg",
            string freeSpinBackground = "fs",
            string respinBackground = "rs")
            : base(backgroundId, regularBackground, freeSpinBackground, respinBackground)
        {
        }

        public override void Subscribe()
        {
            GameStateMachine.InitGame.ParamedEntering += ChangeBackground;
            
            GameStateMachine.MakeRequest.ParamedEntering += ChangeBackground;
        }
        public override void Unsubscribe()
        {
            // The guard lets Unsubscribe run even when no state machine has been assigned.
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntering -= ChangeBackground;
                GameStateMachine.MakeRequest.ParamedEntering -= ChangeBackground;
            }
        }
        
        /// <summary>
        /// Does nothing here; a derived class can override it to add respin background behaviour.
        /// </summary>
        protected virtual void ShowRespinBackground()
        {
        }
    }
}
