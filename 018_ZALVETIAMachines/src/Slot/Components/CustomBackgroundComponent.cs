/*
 * Switches the slot's background by posting a state machine event, named by the game's mode, to
 * one background node in the slot scene. Subscribe hooks ChangeBackground to the entering of the
 * init and request states, where it picks the state from the incoming response, and hooks
 * ShowRegularBackground to the end of free spins. Unsubscribe detaches the same three handlers.
 */
using Evtero.Ext;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// Shows the slot's background for the game's mode: the background node's state for re-spins, for free spins,
    /// else the regular one, as a game starts or a spin is asked for, and the regular one again when free spins
    /// end.
    /// </summary>
    public class CustomBackgroundComponent : SlotComponent
    {
        private readonly string _backgroundId;
        private readonly string _regularBackground;
        private readonly string _freeSpinBackground;
        private readonly string _respinBackground;

        public CustomBackgroundComponent(string backgroundId, string regularBackground, string freeSpinBackground,
            string respinBackground)
        {
            _backgroundId = backgroundId;
            _regularBackground = regularBackground;
            _freeSpinBackground = freeSpinBackground;
            _respinBackground = respinBackground;
        }

        public override void Subscribe()
        {
            GameStateMachine.InitGame.ParamedEntering += ChangeBackground;
            GameStateMachine.MakeRequest.ParamedEntering += ChangeBackground;
            GameStateMachine.EndOfFreeSpins.Entered += ShowRegularBackground;
        }

        public override void Unsubscribe()
        {
            // A null state machine is skipped rather than dereferenced.
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntering -= ChangeBackground;
                GameStateMachine.MakeRequest.ParamedEntering -= ChangeBackground;
                GameStateMachine.EndOfFreeSpins.Entered -= ShowRegularBackground;
            }
        }

        protected void ChangeBackground(SpinResponse current, SpinResponse previous)
        {
            // A null current response leaves the background as it is.
            if (current == null)
            {
                return;
            }
            // Re-spins take precedence over free spins: a response with ReSpinCount 1 and a free
            // spins count of 3 still shows the re-spin state. A null FreeSpins makes the
            // comparison false, so the regular state is shown.
            ShowBackground(current.ReSpinCount > 0 ? _respinBackground
                : current.FreeSpins?.Count > 0 ? _freeSpinBackground
                : _regularBackground);
        }

        protected void ShowRegularBackground()
        {
            ShowBackground(_regularBackground);
        }

        protected void ShowRespinBackground()
        {
            ShowBackground(_respinBackground);
        }

        private void ShowBackground(string state)
        {
            // If no node has the background id, nothing is posted.
            MachineEnvironment.SlotScene.FindById(_backgroundId)?.PostStateMachineEvent(state);
        }
    }
}
