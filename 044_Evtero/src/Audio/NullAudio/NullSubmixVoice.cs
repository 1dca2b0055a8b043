/*
 * Submix voice for the null backend; disposing it and changing its volume are no-ops, since
 * nothing is mixed.
 */
namespace Evtero.Audio.NullAudio
{
    public class NullSubmixVoice : SubmixVoice
    {
        public NullSubmixVoice(IAudioDevice device)
            : base(device)
        {
        }

        protected override void Dispose(bool disposing)
        {
        }
        protected override void SetVolume(float volume)
        {
        }
    }
}
