using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.Sounds
{
    /// <summary>Stops the sound: through its scene's "stop" state where it has one, else directly.</summary>
    public class StopSoundAction : BaseSoundAction
    {
        public StopSoundAction(ISoundPlayerWrapper sound, bool executeOnEnd = true) : base(sound, executeOnEnd)
        {
        }

        protected override string StateName => "stop";

        protected override void ExecuteSoundAction()
        {
            Sound.Stop();
        }
    }
}
