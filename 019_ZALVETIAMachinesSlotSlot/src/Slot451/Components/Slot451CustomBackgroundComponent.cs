/*
 * Switches the slot background as the game state machine moves. Entering the init-game or
 * make-request state with a spin response runs ChangeBackground, and entering the
 * end-of-free-spins state restores the regular background. Subscribe and Unsubscribe use the same
 * casts and null checks, so each handler removed is one that was added. The background names come
 * from the constructor defaults passed to the base component.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Components
{
    public class Slot451CustomBackgroundComponent : CustomBackgroundComponent
    {
        /// <summary>
        /// The defaults name the controller and its regular, free-spin and respin backgrounds, and
        /// callers may override any of them.
        /// </summary>
        public Slot451CustomBackgroundComponent(string backgroundId = "slot_ctrl", string regularBackground = "bg", string freeSpinBackground = "fs", string respinBackground = "rs") : base(backgroundId, regularBackground, freeSpinBackground, respinBackground)
        {
        }

        public override void Subscribe()
        {
            // The as casts yield null when a state does not carry a SpinResponse, so such a state
            // gets no handler instead of the cast throwing.
            var initGame = GameStateMachine.InitGame as IState<SpinResponse>;
            var makeRequest = GameStateMachine.MakeRequest as IState<SpinResponse>;
            if (initGame != null)
            {
                initGame.ParamedEntering += ChangeBackground;
            }
            if (makeRequest != null)
            {
                makeRequest.ParamedEntering += ChangeBackground;
            }
            
            if (GameStateMachine.EndOfFreeSpins != null)
            {
                GameStateMachine.EndOfFreeSpins.Entered += ShowRegularBackground;
            }
        }

        /// <summary>
        /// Does nothing when the state machine is already gone. Otherwise it detaches exactly the
        /// handlers Subscribe would have attached.
        /// </summary>
        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                var initGame = GameStateMachine.InitGame as IState<SpinResponse>;
                var makeRequest = GameStateMachine.MakeRequest as IState<SpinResponse>;
                if (initGame != null)
                {
                    initGame.ParamedEntering -= ChangeBackground;
                }
                if (makeRequest != null)
                {
                    makeRequest.ParamedEntering -= ChangeBackground;
                }
                if (GameStateMachine.EndOfFreeSpins != null)
                {
                    GameStateMachine.EndOfFreeSpins.Entered -= ShowRegularBackground;
                }
            }
        }

        protected virtual void ShowRespinBackground()
        {
        }
    }
}
