using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;

namespace ZALVETIA.Machines.Slot.Actions.NoWinLines.Animations
{
    /// <summary>
    /// Free spins of slots that pay without lines: each free spin's win frames its icons while the free spins' music is
    /// lowered.
    /// </summary>
    public class NoWinLinesFreeSpinAnimationComponent : FreeSpinAnimationComponent
    {
        /// <summary>The free spins' music (their looping spin sound).</summary>
        protected ISoundPlayerWrapper FsSound;

        public override void Initialize()
        {
            FsSound = MachineEnvironment.FreeSpinSoundModel?.GetStartSpinSound();
            base.Initialize();
        }

        protected override AbstractIntervalAction BuildFreeSpinLineAction(SpinResponse response, ISpinConfig spinConfig)
        {
            return CreateFreeSpinAnimation(response);
        }

        protected virtual AbstractIntervalAction CreateFreeSpinAnimation(SpinResponse response)
        {
            return new FreeSpinNoWinLineAction(MachineEnvironment.ReelEngine, response.ViewReels, response.WinLines,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, FreeSpinConfig,
                MachineEnvironment.FreeSpinSoundModel.GetWinSound(), FsSound);
        }
    }
}
