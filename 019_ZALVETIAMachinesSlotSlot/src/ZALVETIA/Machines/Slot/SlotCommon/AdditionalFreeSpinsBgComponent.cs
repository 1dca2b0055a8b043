/*
 * Shows the game scene's free spins background node while free spins run. Initialize looks the
 * node up once, and Subscribe hooks the state machine's begin and end of free spins to switch its
 * visibility on and off. Unsubscribe removes both handlers.
 */
using Evtero.Components;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The slot's free spins background (the slot's "fs_bg" node): shown as free spins begin, hidden as they end.
    /// </summary>
    public class AdditionalFreeSpinsBgComponent : SlotComponent
    {
        protected GameComponent _scene;
        protected GameComponent _bg;

        public override void Initialize()
        {
            base.Initialize();
            _scene = MachineEnvironment.SlotScene;
            // The cast gives null when the game scene is not a GraphicsSlotGame<BaseReelsGame>;
            // _bg then stays null and both handlers do nothing.
            _bg = (MachineEnvironment.GameScene as GraphicsSlotGame<BaseReelsGame>)?.GetFreeSpinsBackground();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            // Showing on Entering makes the background visible before the begin state runs, while
            // hiding waits until the end state has been entered.
            GameStateMachine.BeginFreeSpins.Entering += ShowFreeSpinsBg;
            GameStateMachine.EndOfFreeSpins.Entered += HideFreeSpinsBg;
        }

        public override void Unsubscribe()
        {
            // Unsubscribe can run when no state machine was set, so the removal is skipped rather
            // than dereferencing null.
            if (GameStateMachine != null)
            {
                GameStateMachine.BeginFreeSpins.Entering -= ShowFreeSpinsBg;
                GameStateMachine.EndOfFreeSpins.Entered -= HideFreeSpinsBg;
            }
            base.Unsubscribe();
        }

        protected virtual void ShowFreeSpinsBg()
        {
            if (_bg != null)
            {
                _bg.Visible = true;
            }
        }

        protected virtual void HideFreeSpinsBg()
        {
            if (_bg != null)
            {
                _bg.Visible = false;
            }
        }
    }
}
