/*
 * Wraps either an effect, which is a SoundResource with its SoundPlayer, or a song, which is a
 * StreamingPlayer, behind one play, stop, pause and resume interface. The constructor picks the
 * kind from the object's runtime type, and each method dispatches on _isEffect to the one player
 * that was set. OnPlayingFinished fires when the player reports a finish and also on every Stop.
 * The sound manager's chained playback uses this to move to the next part.
 */
using System;
using Evtero.Audio;
using Evtero.AudioPlayers;

namespace ZALVETIA.Machines.Sound
{
    public class Sound
    {
        private readonly SoundPlayer _instance;

        private readonly StreamingPlayer _song;

        /// <summary>
        /// Set once by the constructor; it picks whether _instance or _song is used, and the other
        /// stays null.
        /// </summary>
        private bool _isEffect;

        private bool _finishedHooked;


        /// <summary>
        /// A SoundResource needs a non-null player, or ArgumentNullException is thrown, and the
        /// given resource overwrites the player's SoundResource. Any type other than these two
        /// throws InvalidCastException.
        /// </summary>
        public Sound(Object soundObject, SoundPlayer instance = null)
        {
            if (soundObject is SoundResource)
            {
                if (instance == null)
                {
                    throw new ArgumentNullException("Instance is null");
                }
                _instance = instance;
                _instance.SoundResource = (SoundResource)soundObject;
                // 是音效
                _isEffect = true;
            }
            else if (soundObject is StreamingPlayer)
            {
                _song = (StreamingPlayer)soundObject;
                // 是音乐
                _isEffect = false;
            }
            else
            {
                throw new InvalidCastException("SoundObject is not sound or song.");
            }
        }

        /// <summary>
        /// 是否循环
        /// </summary>
        public bool Looped { get; set; }

        public bool ForcePlay { get; set; }

        /// <summary>
        /// Starts with an empty handler, so the null checks below pass even with no subscribers.
        /// </summary>
        public event Action OnPlayingFinished = () => { };

        public event Action OnPlayingStarted = () => { };

        public void Play()
        {
            // ForcePlay restarts through Stop, so OnPlayingFinished is raised before
            // OnPlayingStarted.
            if (ForcePlay)
            {
                Stop();
            }
            if (OnPlayingStarted != null)
            {
                OnPlayingStarted();
            }
            AbstractPlayer player;
            if (_isEffect)
            {
                _instance.Looping = Looped;
                _instance.Play();
                player = _instance;
            }
            else
            {
                _song.Looping = Looped;
                _song.Play();
                player = _song;
            }
            if (OnPlayingFinished != null && !_finishedHooked)
            {
                // The PlayingFinished handler is added once, on the first Play, so one finish
                // raises OnPlayingFinished once.
                _finishedHooked = true;
                player.PlayingFinished += () => OnPlayingFinished();
            }
        }

        public void Stop()
        {
            if (_isEffect)
            {
                _instance.Stop();
            }
            else
            {
                _song.Stop();
            }

            // Raised on every Stop, even when nothing was playing.
            if (OnPlayingFinished != null)
            {
                OnPlayingFinished();
            }
        }

        public void Pause()
        {
            if (_isEffect)
            {
                _instance.Pause();
            }
            else
            {
                _song.Pause();
            }
        }

        public void Resume()
        {
            if (_isEffect)
            {
                _instance.Resume();
            }
            else
            {
                _song.Resume();
            }
        }

        /// <summary>
        /// Stops and disposes the song's player, and disposes the effect's player without stopping
        /// it first.
        /// </summary>
        public void Dispose()
        {
            if (_song != null)
            {
                _song.Stop();
                _song.Dispose();
            }
            if (_instance != null)
            {
                _instance.Dispose();
            }
            GC.SuppressFinalize(this);
        }
    }
}
