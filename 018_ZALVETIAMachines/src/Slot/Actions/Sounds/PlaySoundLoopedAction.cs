using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Actions.Sounds
{
    /// <summary>Plays the sound over and over (a spin's sound, until a stop or a fade ends it).</summary>
    public class PlaySoundLoopedAction : PlaySoundAction
    {
        public PlaySoundLoopedAction(SoundPlayerNode sound, bool executeOnEnd = true) : base(sound, executeOnEnd)
        {
        }

        protected override void ExecuteSoundAction()
        {
            Sound.Loop = true;
            base.ExecuteSoundAction();
        }
    }
}
