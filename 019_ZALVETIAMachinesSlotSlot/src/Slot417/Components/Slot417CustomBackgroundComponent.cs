/*
 * Background component for this slot that uses "fs" for both free spins and respins and ties its
 * background change only to the InitGame state's ParamedEntering event.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Components
{
    public class Slot417CustomBackgroundComponent : CustomBackgroundComponent
    {
        public Slot417CustomBackgroundComponent(string backgroundId = "background", 
            string regularBackground = "bg", 
            string freeSpinBackground = "fs",
            string respinBackground = "fs")
            : base(backgroundId, regularBackground, freeSpinBackground, respinBackground)
        {
        }

        /// <summary>
        /// Replaces the base subscription rather than adding to it, because base.Subscribe is not
        /// called.
        /// </summary>
        public override void Subscribe()
        {
            GameStateMachine.InitGame.ParamedEntering += ChangeBackground;
        }

        public override void Unsubscribe()
        {
            // The null check lets Unsubscribe run even when the state machine was never set.
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntering -= ChangeBackground;
            }
        }
    }
}
