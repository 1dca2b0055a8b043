using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins;
using Evtero.Ext;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Components
{
    /// <summary>
    /// Slot384's background (its free spins' mode provider's mode is the
    /// background's index): the reels' background control shows the state of the mode its provider tells as a game
    /// starts or a spin is asked for, and the base game's again as free spins end. The node and the states' names
    /// are invented (424's node; no file names them).
    /// </summary>
    public class Slot384CustomBackgroundComponent : SlotComponent
    {
        private const string BackgroundId = "reel_bg_0";
        private const string ModeState = "mode_{0}";

        private readonly ISlot384FreeSpinModeProvider _modeProvider;

        public Slot384CustomBackgroundComponent(ISlot384FreeSpinModeProvider modeProvider)
        {
            _modeProvider = modeProvider;
        }

        public override void Subscribe()
        {
            GameStateMachine.InitGame.ParamedEntering += ShowCurrentMode;
            GameStateMachine.MakeRequest.ParamedEntering += ShowCurrentMode;
            GameStateMachine.EndOfFreeSpins.Entered += ShowBaseMode;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntering -= ShowCurrentMode;
                GameStateMachine.MakeRequest.ParamedEntering -= ShowCurrentMode;
                GameStateMachine.EndOfFreeSpins.Entered -= ShowBaseMode;
            }
        }

        private void ShowCurrentMode(SpinResponse current, SpinResponse previous)
        {
            ShowMode(_modeProvider.GetCurrentMode());
        }

        private void ShowBaseMode()
        {
            ShowMode(_modeProvider.GetBaseMode());
        }

        private void ShowMode(int mode)
        {
            MachineEnvironment.SlotScene.FindById(BackgroundId)?.PostStateMachineEvent(string.Format(ModeState, mode));
        }
    }
}
