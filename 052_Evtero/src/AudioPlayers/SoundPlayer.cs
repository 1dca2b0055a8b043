using System.Threading;
using Evtero.Audio;
using Evtero.Threading;

namespace Evtero.AudioPlayers
{
    /// <summary>
    /// Plays a sound held whole in one audio buffer, again and again while Looping is set, on a
    /// voice borrowed from the voice manager for the time it plays.
    /// </summary>
    public class SoundPlayer : AbstractPlayer
    {
        private SourceVoice _voice;
        private CancellationToken _token;

        public SoundResource SoundResource;

        public SoundPlayer(AudioSupport support, IMarshaller marshaller) : base(support, marshaller)
        {
        }

        protected override SourceVoice PrepareVoice()
        {
            if (SoundResource == null || SoundResource.Buffer == null)
            {
                return null;
            }
            _voice = VoiceManager.GetVoice(SoundResource.Format);
            return _voice;
        }

        protected override void DoPlay(CancellationToken token)
        {
            _token = token;
            _voice.BufferEnd += OnBufferEnd;
            _voice.EnqueueBuffer(SoundResource.Buffer);
            _voice.Play();
        }

        /// <summary>
        /// Runs on the device's thread. It takes no player lock: Stop holds that lock while it
        /// waits for the device to let go of the voice.
        /// </summary>
        private void OnBufferEnd(SourceVoice voice)
        {
            CancellationToken token = _token;
            if (token.IsCancellationRequested || voice != _voice)
            {
                return;
            }
            if (Looping)
            {
                voice.EnqueueBuffer(SoundResource.Buffer);
                return;
            }
            DoPlayingFinish(token);
        }

        protected override void DoStop()
        {
            SourceVoice voice = _voice;
            _voice = null;
            if (voice != null)
            {
                voice.BufferEnd -= OnBufferEnd;
                VoiceManager.ReleaseVoice(voice);
            }
        }

        protected override void DoPause()
        {
            _voice?.Pause();
        }

        protected override void DoResume()
        {
            _voice?.Resume();
        }
    }
}
