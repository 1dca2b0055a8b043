using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Actions.Sounds
{
    /// <summary>Stops a sound that plays over and over (a spin's sound its start played looped).</summary>
    public class StopSoundLoopedAction : StopSoundAction
    {
        public StopSoundLoopedAction(SoundPlayerNode sound, bool executeOnEnd = true) : base(sound, executeOnEnd)
        {
        }

        protected override void ExecuteSoundAction()
        {
            Sound.Loop = false;
            base.ExecuteSoundAction();
        }
    }
}
