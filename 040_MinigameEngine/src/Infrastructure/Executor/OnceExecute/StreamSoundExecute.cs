/*
 * One-shot step that plays a streaming player and owns it until disposed. The finished handler is
 * attached in the constructor; it signals completion only for initial steps and does not dispose
 * the player. Pause lets callers pause, resume or restart playback.
 */
namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
    using Evtero.AudioPlayers;

    internal class StreamSoundExecute : BaseOnceExecute
    {
        private StreamingPlayer _sound;
        private bool _soundPaused;

        public StreamSoundExecute(StreamingPlayer sound, bool loop, bool isInitial) : base(isInitial)
        {
            _sound = sound;
            _sound.Looping = loop;
            _sound.PlayingFinished += this.OnPlayingFinished;
        }

        public override void Dispose()
        {
            if (_sound != null)
            {
                _sound.PlayingFinished -= this.OnPlayingFinished;
                _sound.Stop();
                _sound.Dispose();
                _sound = null;
            }

            // ReSharper disable once RedundantBaseQualifier
            base.Dispose();
        }

        protected override void InternalStart()
        {
            // Nothing plays when sound is off or after Dispose has cleared the player; only an
            // initial step then reports done at once.
            if (!MiniGameExecute.IsSoundEnabled || _sound == null)
            {
                if (IsInitial)
                {
                    this.RaiseDoneEvent();
                }

                return;
            }

            _sound.Play();
        }

        private void OnPlayingFinished()
        {
            if (IsInitial)
            {
                this.RaiseDoneEvent();
            }
        }

        public void Pause(bool play)
        {
            if (_sound == null)
            {
                return;
            }

            // Resume continues a paused stream, and otherwise Play is called. Pause(false) then
            // Pause(true) resumes, while Pause(true) alone starts playback.
            if (play)
            {
                if (_soundPaused)
                {
                    _sound.Resume();
                }
                else
                {
                    _sound.Play();
                }
            }
            else
            {
                _sound.Pause();
            }

            // The flag follows the last request, so play=false marks the stream as paused for the
            // next call.
            _soundPaused = !play;
        }
    }
}
