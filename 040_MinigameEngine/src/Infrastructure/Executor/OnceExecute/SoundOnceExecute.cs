/*
 * One-shot step that plays a sound resource through a player and owns both of them. The
 * constructor sets the resource and looping, InternalStart plays the sound, and the finished
 * handler signals completion and releases everything.
 */
namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
    using Evtero.Audio;
    using Evtero.AudioPlayers;

    internal class SoundOnceExecute : BaseOnceExecute
    {
        private SoundPlayer _player;
        private SoundResource _sound;

        public SoundOnceExecute(SoundPlayer player, SoundResource sound, bool loop, bool isInitial) : base(isInitial)
        {
            _sound = sound;
            _player = player;
            _player.Looping = loop;
            _player.SoundResource = sound;
        }

        public override void Dispose()
        {
            if (_player != null)
            {
                _player.PlayingFinished -= this.OnPlayingFinished;
                _player.Stop();
                _player.Dispose();
                // Nulling the fields makes a repeated Dispose skip the release.
                _player = null;
            }

            if (_sound != null)
            {
                _sound.Dispose();
                _sound = null;
            }

            // ReSharper disable once RedundantBaseQualifier
            base.Dispose();
        }

        protected override void InternalStart()
        {
            // With sound off, nothing plays and the finished handler is never attached; only an
            // initial step reports done at once.
            if (!MiniGameExecute.IsSoundEnabled)
            {
                if (IsInitial)
                {
                    this.RaiseDoneEvent();
                }

                return;
            }

            _player.PlayingFinished += this.OnPlayingFinished;
            _player.Play();
        }

        private void OnPlayingFinished()
        {
            if (IsInitial)
            {
                this.RaiseDoneEvent();
            }

            // The step disposes itself after one playback, which releases its player and sound.
            this.Dispose();
        }
    }
}
