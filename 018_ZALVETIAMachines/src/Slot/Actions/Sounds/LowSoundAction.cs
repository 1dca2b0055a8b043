using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.Sounds
{
    /// <summary>Lowers the sound under another one: through its scene's "low" state where it has one, else by halving its volume.</summary>
    public class LowSoundAction : BaseSoundAction
    {
        public LowSoundAction(ISoundPlayerWrapper sound, bool executeOnEnd = true) : base(sound, executeOnEnd)
        {
        }

        protected override string StateName => "low";

        protected override void ExecuteSoundAction()
        {
            if (Sound.Player != null)
            {
                Sound.Player.Volume *= 0.5f;
            }
        }
    }
}
