using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator
{
    /// <summary>The anticipation's sound: played as the reel starts to anticipate, stopped as it ends.</summary>
    public class AccelerateSoundReelAnticipator : IReelAnticipator
    {
        private readonly SoundPlayerNode _sound;

        public AccelerateSoundReelAnticipator(SoundPlayerNode sound)
        {
            _sound = sound;
        }

        public void StartAnticipation()
        {
            _sound?.Play();
        }

        public void EndAnticipation()
        {
            _sound?.Stop();
        }
    }
}
