using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.Sounds
{
    /// <summary>Fades the sound out: through its scene's "fade_out" state where it has one, else it stops at once.</summary>
    public class FadeStopSoundAction : BaseSoundAction
    {
        public FadeStopSoundAction(ISoundPlayerWrapper sound, bool executeOnEnd = true) : base(sound, executeOnEnd)
        {
        }

        protected override string StateName => "fade_out";

        protected override void ExecuteSoundAction()
        {
            Sound.Stop();
        }
    }
}
