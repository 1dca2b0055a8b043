using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.Sounds
{
    /// <summary>Plays the sound: through its scene's "play" state where it has one, else directly.</summary>
    public class PlaySoundAction : BaseSoundAction
    {
        public PlaySoundAction(ISoundPlayerWrapper sound, bool executeOnEnd = true) : base(sound, executeOnEnd)
        {
        }

        /// <summary>A V3 scene's sound node, as the MAAS machines hand their sounds on.</summary>
        public PlaySoundAction(SoundPlayerNode sound, bool executeOnEnd = true)
            : this(ZALVETIA.Machines.Shared.Utils.GetSoundWrapper(sound), executeOnEnd)
        {
        }

        protected override string StateName => "play";

        protected override void ExecuteSoundAction()
        {
            Sound.Play();
        }
    }
}
