using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The sounds the reels play (a spin's start, a reel's stop, the win, a reel's anticipation and its speed-up)
    /// from the slot's sounds scene, for regular spins and for free spins (their own sounds, "fs_" before the name,
    /// where the scene has them), handed to the environment.
    /// </summary>
    public class SpinSoundModelsComponent : EnvironmentComponent
    {
        public const string FreeSpinPrefix = "fs_";

        private GameComponent _soundsScene;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _soundsScene = context.SoundsScene;
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            MachineEnvironment.RegularSpinSoundModel = new SpinSoundModel(_soundsScene, string.Empty);
            MachineEnvironment.FreeSpinSoundModel = new SpinSoundModel(_soundsScene, FreeSpinPrefix);
        }

        private class SpinSoundModel : IReelSoundModel
        {
            private readonly GameComponent _soundsScene;
            private readonly string _prefix;

            public SpinSoundModel(GameComponent soundsScene, string prefix)
            {
                _soundsScene = soundsScene;
                _prefix = prefix;
            }

            public ISoundPlayerWrapper GetStopReelSound() => Find("stop_reel");

            public ISoundPlayerWrapper GetStartSpinSound() => Find("start_spin");

            public ISoundPlayerWrapper GetWinSound() => Find("win");

            public ISoundPlayerWrapper GetAnticipatorSound(int reel, int anticipator) => Find("anticipation_" + reel);

            public ISoundPlayerWrapper GetReelAccelerationSound() => Find("speed_up");

            /// <summary>The sound of that name of this model's spins, else the regular spins' one; none where the scene has neither.</summary>
            private ISoundPlayerWrapper Find(string name)
            {
                var node = _soundsScene?.BfSearch<GameComponent>(_prefix + name) ?? _soundsScene?.BfSearch<GameComponent>(name);
                return node != null && SoundPlayerWrapperBuilder.IsValideComponent(node)
                    ? SoundPlayerWrapperBuilder.ToSoundWrapper(node)
                    : null;
            }
        }
    }
}
