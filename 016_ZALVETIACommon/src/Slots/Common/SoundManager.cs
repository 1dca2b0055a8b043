using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Audio;
using Evtero.Audio.Ogg;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Scene.V3.Widgets;
using Slots.Common.DeviceInfo;

namespace Slots.Common
{
    /// <summary>
    /// The lobby's sounds: the click that subscribed buttons make, played unless the user turned sounds off
    /// or the host turned the click off; and a game's named sounds: effects (loaded whole, one player a name)
    /// and streamed songs, each name read from the file GetFileName gives it.
    /// </summary>
    public class SoundManager
    {
        public const string ButtonClickSound = "Sounds/button_click";

        /// <summary>Set by the host at start: false lets the buttons click.</summary>
        public static bool DisableClickSound { get; set; }

        private readonly Game _game;
        private readonly IContentManager _contentManager;
        private readonly UserSettings _userSettings;
        private readonly Dictionary<AbstractButtonNode, System.Action> _subscriptions = new Dictionary<AbstractButtonNode, System.Action>();
        private SoundPlayer _clickPlayer;

        public SoundManager(Game game, IContentManager contentManager, UserSettings userSettings)
        {
            _game = game;
            _contentManager = contentManager;
            _userSettings = userSettings;
        }

        /// <summary>Each button clicks when it is clicked, once however often it is subscribed.</summary>
        public void Subscribe(params AbstractButtonNode[] buttons)
        {
            foreach (var button in buttons)
            {
                if (button == null || _subscriptions.ContainsKey(button))
                {
                    continue;
                }
                System.Action handler = PlayButtonClick;
                _subscriptions.Add(button, handler);
                button.Clicked += handler;
            }
        }

        public void Unsubscribe(params AbstractButtonNode[] buttons)
        {
            foreach (var button in buttons)
            {
                if (button != null && _subscriptions.TryGetValue(button, out var handler))
                {
                    button.Clicked -= handler;
                    _subscriptions.Remove(button);
                }
            }
        }

        public void PlayButtonClick()
        {
            if (DisableClickSound || (_userSettings != null && !_userSettings.SoundsEnabled))
            {
                return;
            }
            if (_clickPlayer == null)
            {
                _clickPlayer = new SoundPlayer(_game.AudioSupport, _game.Platform.GameThreadEnvironment)
                {
                    SoundResource = _contentManager.Load<SoundResource>(ButtonClickSound)
                };
            }
            _clickPlayer.Stop();
            _clickPlayer.Play();
        }

        private readonly Dictionary<string, SoundPlayer> _sounds = new Dictionary<string, SoundPlayer>();
        private readonly Dictionary<string, StreamingPlayer> _songs = new Dictionary<string, StreamingPlayer>();
        private readonly List<string> _preloaded = new List<string>();

        /// <summary>The content file of a sound's name; the name itself unless a game maps it.</summary>
        protected virtual string GetFileName(string name)
        {
            return name;
        }

        /// <summary>Names an effect that Load loads ahead of its first play.</summary>
        public void PreloadSound(string name)
        {
            _preloaded.Add(name);
        }

        public void Load()
        {
            foreach (var name in _preloaded)
            {
                GetSound(name);
            }
        }

        /// <summary>Plays a named effect from its start; null when sounds are off or the game has no such sound.</summary>
        public SoundPlayer PlaySound(string name, bool looping = false)
        {
            var player = _userSettings != null && !_userSettings.SoundsEnabled ? null : GetSound(name);
            if (player != null)
            {
                player.Stop();
                player.Looping = looping;
                player.Play();
            }
            return player;
        }

        /// <summary>A new streamed player of a named song, not playing; null when the game has no such song.</summary>
        public StreamingPlayer CreateStreamedSound(string name)
        {
            var stream = _contentManager.OpenStream(GetFileName(name));
            if (stream == null)
            {
                return null;
            }
            return new StreamingPlayer(_game.AudioSupport, _game.Platform.GameThreadEnvironment)
            {
                Decoder = OggVorbisDecoder.CreateOggVorbisDecoder(stream, 2048)
            };
        }

        /// <summary>Plays a named song from its start, in place of that song playing before.</summary>
        public StreamingPlayer PlayStreamedSound(string name, bool looping = false)
        {
            StopStreamedSound(name);
            if (_userSettings != null && !_userSettings.SoundsEnabled)
            {
                return null;
            }
            var player = CreateStreamedSound(name);
            if (player != null)
            {
                player.Looping = looping;
                player.Play();
                _songs[name] = player;
            }
            return player;
        }

        public void StopStreamedSound(string name)
        {
            if (_songs.TryGetValue(name, out var player))
            {
                _songs.Remove(name);
                player.Stop();
                player.Dispose();
            }
        }

        /// <summary>Stops every effect and every song but the one named.</summary>
        public void StopAllExceptOneSong(string name)
        {
            foreach (var sound in _sounds.Values)
            {
                sound?.Stop();
            }
            foreach (var song in _songs.Keys.Where(song => song != name).ToList())
            {
                StopStreamedSound(song);
            }
        }

        public void Stop()
        {
            StopAllExceptOneSong(null);
        }

        public void Pause(bool pause)
        {
            foreach (var player in _sounds.Values.Cast<AbstractPlayer>().Concat(_songs.Values))
            {
                if (pause)
                {
                    player?.Pause();
                }
                else
                {
                    player?.Resume();
                }
            }
        }

        public void Dispose()
        {
            Stop();
            foreach (var sound in _sounds.Values)
            {
                sound?.Dispose();
            }
            _sounds.Clear();
        }

        /// <summary>The named effect's player, kept once made; null (kept as well) when the game has no such sound.</summary>
        private SoundPlayer GetSound(string name)
        {
            if (!_sounds.TryGetValue(name, out var player))
            {
                var resource = _contentManager.Load<SoundResource>(GetFileName(name));
                player = resource == null ? null : new SoundPlayer(_game.AudioSupport, _game.Platform.GameThreadEnvironment) { SoundResource = resource };
                _sounds[name] = player;
            }
            return player;
        }
    }
}
