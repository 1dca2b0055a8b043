using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.AudioPlayers;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot110
{
    /// <summary>
    /// The machine's songs (the sounds scene's "song_0", "song_1"... whose first child plays each; a scene without
    /// them plays none), as its older form played them: a song picked at random plays while the reels spin and
    /// fades out (over 8 seconds) once they stop, to go on at the next spin; a song that ends gives way to another.
    /// While regular spin sound is off (the free spins' music) the song plays on through the stops.
    /// </summary>
    internal class ElvisPlaylist
    {
        /// <summary>The songs' nodes in the sounds scene, numbered from 0.</summary>
        public const string SongPattern = "song_{0}";

        /// <summary>The fade's length, in seconds.</summary>
        public const float FadeOutDuration = 8f;

        private readonly List<AbstractPlayer> _songs = new List<AbstractPlayer>();
        private readonly Evtero.Game _game;
        private readonly Random _random = new Random();
        private AbstractPlayer _current;
        private ActionActivator _fade;

        public ElvisPlaylist(SceneObject sounds)
        {
            if (sounds == null)
            {
                return;
            }

            _game = sounds.Game;
            for (var index = 0; ; index++)
            {
                var song = sounds.FindById<SceneObject>(string.Format(SongPattern, index));
                if (song == null || song.Children.Count == 0 || !(song.Children[0] is SoundPlayerSceneObject player))
                {
                    break;
                }
                _songs.Add(player.Player);
            }
        }

        /// <summary>Whether the song follows each spin (fades out as the reels stop); off, it plays on.</summary>
        public bool IsPlayRegularSpinSound { get; set; } = true;

        /// <summary>Plays the song on (a new one if none is playing), at full volume.</summary>
        public void Play()
        {
            StopFade();
            if (_current == null)
            {
                if (_songs.Count == 0)
                {
                    return;
                }

                _current = _songs[_random.Next(_songs.Count)];
                _current.Looping = false;
                _current.PlayingFinished += OnSongFinished;
            }

            _current.Volume = 1f;
            if (_current.State == PlayerState.Paused)
            {
                _current.Resume();
            }
            else if (_current.State != PlayerState.Playing)
            {
                _current.Play();
            }
        }

        public void Pause()
        {
            StopFade();
            _current?.Pause();
        }

        /// <summary>Stops the song; the next play picks another.</summary>
        public void Stop()
        {
            StopFade();
            if (_current == null)
            {
                return;
            }

            _current.PlayingFinished -= OnSongFinished;
            _current.Stop();
            _current.Volume = 1f;
            _current = null;
        }

        public AbstractIntervalAction GetPlayAction()
        {
            return new FuncIntervalAction(Play, true);
        }

        public AbstractIntervalAction GetPauseAction()
        {
            return new FuncIntervalAction(Pause, true);
        }

        /// <summary>Starts the song's fade out (it pauses at its end) on a regular spin; the plan does not wait for it.</summary>
        public AbstractIntervalAction GetFadeStopAction()
        {
            return new FuncIntervalAction(FadeOut, true);
        }

        private void FadeOut()
        {
            var song = _current;
            if (!IsPlayRegularSpinSound || song == null || _game == null)
            {
                return;
            }

            StopFade();
            var fade = new InterpolateIntervalAction<float>().WithParameters(
                FadeOutDuration * 1000, song.Volume, 0f, (from, to, amount) => from + (to - from) * amount);
            fade.ValueChange += volume => song.Volume = volume;
            _fade = new ActionActivator(_game.FramePulse, fade);
            _fade.Action.Done += () =>
            {
                song.Pause();
                song.Volume = 1f;
            };
            _fade.Start();
        }

        private void StopFade()
        {
            _fade?.Stop();
            _fade = null;
        }

        private void OnSongFinished()
        {
            var wasPlaying = _current != null;
            Stop();
            if (wasPlaying)
            {
                Play();
            }
        }
    }
}
