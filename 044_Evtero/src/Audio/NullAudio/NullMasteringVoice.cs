/*
 * Mastering voice for the null backend; disposing it and changing its volume do nothing, since
 * there is no output to release or adjust.
 */
namespace Evtero.Audio.NullAudio
{
    public class NullMasteringVoice : MasteringVoice
    {
        public NullMasteringVoice(IAudioDevice device)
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
