/*
 * Audio device that produces no sound: it builds null voices and buffers, and it creates its
 * mastering voice once in the constructor.
 */
namespace Evtero.Audio.NullAudio
{
    public class NullAudioDevice : AbstractAudioDevice
    {
        public NullAudioDevice()
        {
            MasteringVoice = new NullMasteringVoice(this);
        }

        public override AudioDeviceInfo Info
        {
            // Builds a new info value on each read, always reporting the Null API.
            get
            {
                return new AudioDeviceInfo()
                {
                    RenderingApi = AudioRenderingApi.Null,
                };
            }
        }

        protected override SourceVoice CreateSourceVoiceInternal(PcmFormat format)
        {
            return new NullSourceVoice(this, format);
        }

        public override SubmixVoice CreateSubmixVoice()
        {
            return new NullSubmixVoice(this);
        }

        public override AudioBuffer CreateAudioBuffer(int size)
        {
            return new NullAudioBuffer(size);
        }
    }
}
