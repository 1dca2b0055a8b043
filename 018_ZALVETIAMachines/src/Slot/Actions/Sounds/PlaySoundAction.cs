using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.Sounds
{
    /// <summary>Plays the sound: through its scene's "play" state where it has one, else directly.</summary>
    public class PlaySoundAction : BaseSoundAction
    {
        public PlaySoundAction(ISoundPlayerWrapper sound, bool executeOnEnd = true) : base(sound, executeOnEnd)
        {
        }

        protected override string StateName => "play";

        protected override void ExecuteSoundAction()
        {
            Sound.Play();
        }
    }
}
