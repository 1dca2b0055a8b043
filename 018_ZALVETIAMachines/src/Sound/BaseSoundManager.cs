/*
 * Loads a package's sound effects and songs into two name-keyed maps and plays, pauses and stops
 * them by name. The constructor opens the package storage and a content manager over it, reads
 * sounds.xml through the subclass's LoadSoundFile, and then Load fills the maps from GetAllEffects
 * and GetAllSongs. A static factory creates SoundManager instances and registers one for each
 * video-slot or mini-game state, so ClearPluginSounds can stop and dispose them together. The
 * user's sound setting drives the platform's master volume. Dispose unloads the sounds and
 * releases the storage, the content manager and the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using ZALVETIA.Machines.Shared;
using Evtero;
using Evtero.Audio;
using Evtero.Audio.Ogg;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Platform;
using Evtero.Storage;
using Evtero.Threading;
using Evtero.Xml;
using Slots.Common.DeviceInfo;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Sound
{
    public abstract class BaseSoundManager : ISoundManager, IDisposable
    {
        protected readonly Game Game;
        protected readonly UserSettings UserSettings;
        private const string CONFIG_FILE_NAME = "sounds.xml";

        /// <summary>
        /// Disposed in Dispose; GetStorage hands out its value.
        /// </summary>
        private DisposableValueSource<IStorage> m_storage;
        private IContentManager m_contentManager;

        protected abstract void LoadSoundFile(Stream packageStream);
        protected abstract Dictionary<string, Sound> GetAllSongs();
        protected abstract Dictionary<string, Sound> GetAllEffects();

        protected IStorage GetStorage()
        {
            return m_storage.Value;
        }

        protected IContentManager GetContentManager()
        {
            return m_contentManager;
        }

        protected IPlatform GetPlatform()
        {
            return m_platform;
        }

        private bool IsLoadedAll { get; set; }

        /// <summary>
        /// 音樂音效工廠類
        /// </summary>
        public static SoundManager Manager(Game game, StateType currenStateType, PackageInfo packageInfo)
        {
            // This field is static, so every manager shares the platform of the game most recently
            // passed here.
            m_platform = game.Platform;
            // Uses the settings from SubscribeToUserSettings, which has to run first, because the
            // constructor subscribes to their SoundsEnabledChanged event.
            var manager = new SoundManager(game, packageInfo, _userSettings);
            // Only video-slot and mini-game managers are registered; managers for other states are
            // returned without being tracked.
            if (currenStateType == StateType.VideoSlot || currenStateType == StateType.MiniGame)
            {
                if (m_soundManagers.ContainsKey(currenStateType))
                {
                    // When this state already has a manager, ClearPluginSounds is queued on the
                    // game's context instead of running at once.
                    ContextMarshaller.MarshalAsync(game, ClearPluginSounds);
                }
                m_soundManagers.Add(currenStateType, manager);
            }
            return manager;
        }

        /// <summary>
        /// Stops and disposes the registered video-slot and mini-game managers, then removes both
        /// keys; removing a key that is absent does nothing.
        /// </summary>
        public static void ClearPluginSounds()
        {
            foreach (var soundManager in m_soundManagers)
            {
                if (soundManager.Value != null)
                {
                    if (soundManager.Key == StateType.VideoSlot || soundManager.Key == StateType.MiniGame)
                    {
                        soundManager.Value.StopAll();
                        soundManager.Value.Dispose();
                    }
                }
            }
            m_soundManagers.Remove(StateType.MiniGame);
            m_soundManagers.Remove(StateType.VideoSlot);
        }

        /// <summary>
        /// Only stores the settings for later Manager calls and subscribes to nothing itself.
        /// </summary>
        public static void SubscribeToUserSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        /// <summary>
        /// Load replaces these maps as a whole, and Unload and Dispose clear them.
        /// </summary>
        private Dictionary<String, Sound> m_effects = new Dictionary<string, Sound>();
        private Dictionary<String, Sound> m_songs = new Dictionary<string, Sound>();

        protected BaseSoundManager(Game game, PackageInfo packageInfo, UserSettings userSettings)
        {
            // 游戏对象
            Game = game;
            // 资源存储
            m_storage = Utils.GetPackageStorage(game.Platform, packageInfo.PackageName);
            // 内容管理器
            m_contentManager = new ContentManager(game, m_storage.Value);
            // 读取包信息(获取音乐名称)
            ProcessPackage(packageInfo);

            UserSettings = userSettings;
            // Subscribing and then calling the handler once applies the current setting right
            // away.
            UserSettings.SoundsEnabledChanged += UserSettings_SoundsEnabledChanged;
            UserSettings_SoundsEnabledChanged(UserSettings.SoundsEnabled);
        }
        void UserSettings_SoundsEnabledChanged(bool enabled)
        {
            // Sets the platform's mastering voice, so the toggle affects all audio, not just this
            // manager's sounds.
            m_platform.AudioDevice.MasteringVoice.Volume = enabled ? 1 : 0;
        }

        /// <summary>
        /// 处理包
        /// </summary>
        private void ProcessPackage(PackageInfo packageInfo)
        {
            try
            {
                // Opens ConfigPath/sounds.xml, or sounds.xml at the root when ConfigPath is empty;
                // with ConfigPath "cfg" the path is cfg/sounds.xml. Any failure is swallowed, and
                // Load runs either way.
                Stream soundFileStream = m_storage.Value.OpenStream(!String.IsNullOrEmpty(packageInfo.ConfigPath) ? packageInfo.ConfigPath + "/" + CONFIG_FILE_NAME : CONFIG_FILE_NAME);
                LoadSoundFile(soundFileStream);
            }
            catch (Exception)
            {
            }
            // 加载包中所有音乐
            Load();
        }

        public virtual void Dispose()
        {
            // Unload stops and disposes every sound before the maps are cleared.
            Unload();
            m_effects.Clear();
            // Stays null until the first chained Play, hence the check.
            if (m_anticipationSoundsStartParts != null)
            {
                m_anticipationSoundsStartParts.Clear();
            }
            m_songs.Clear();
            UserSettings.SoundsEnabledChanged -= UserSettings_SoundsEnabledChanged;
            m_storage.Dispose();
            m_contentManager.Dispose();
            if (soundChangedSubscriber != null)
            {
                soundChangedSubscriber.Dispose();
                soundChangedSubscriber = null;
            }
        }

        /// <summary>
        /// Shared by all managers; only VideoSlot and MiniGame are ever used as keys.
        /// </summary>
        private static Dictionary<StateType, SoundManager> m_soundManagers = new Dictionary<StateType, SoundManager>();
        private static UserSettings _userSettings;
        private static IPlatform m_platform;

        #region Load and Unload
        private StreamingPlayer CreateStreamedSoundInternal(string path)
        {
            // Returns null when the content manager has no stream at this path.
            Stream stream = m_contentManager.OpenStream(path);
            if (stream == null)
            {
                return null;
            }
            var player = new StreamingPlayer(Game.AudioSupport, Game.Platform.GameThreadEnvironment);
            player.Decoder = OggVorbisDecoder.CreateOggVorbisDecoder(stream, 2048);
            return player;
        }

        /// <summary>
        /// Each call makes a new player that is not stored in the maps, so this manager's Unload
        /// and Dispose never touch it.
        /// </summary>
        public StreamingPlayer CreateStreamedSound(string name)
        {
            return CreateStreamedSoundInternal(name);
        }

        public void Load()
        {
            // Replaces the maps with the subclass's dictionaries instead of merging into them.
            m_effects = GetAllEffects();
            m_songs = GetAllSongs();
            IsLoadedAll = true;
        }

        public void Unload()
        {
            foreach (KeyValuePair<string, Sound> instance in m_effects)
            {
                instance.Value.Stop();
                instance.Value.Dispose();
            }
            m_effects.Clear();

            foreach (KeyValuePair<string, Sound> song in m_songs)
            {
                song.Value.Stop();
                song.Value.Dispose();
            }

            m_songs.Clear();

            // Also unloads the resources that were loaded through the content manager.
            m_contentManager.UnLoad();
        }

        /// <summary>
        /// Pausing and resuming touch both effects and songs.
        /// </summary>
        public void Pause(bool pause)
        {
            // Pausing goes through effects and then songs, and resuming through songs and then
            // effects. Songs are null-checked because LoadSong can store null for a missing
            // stream.
            if (pause)
            {
                foreach (Sound instance in m_effects.Values)
                {
                    instance.Pause();
                }
                foreach (Sound song in m_songs.Values)
                {
                    if (song != null)
                    {
                        song.Pause();
                    }
                }
            }
            else
            {
                foreach (Sound song in m_songs.Values)
                {
                    if (song != null)
                    {
                        song.Resume();
                    }
                }
                foreach (Sound instance in m_effects.Values)
                {
                    instance.Resume();
                }
            }
        }

        #endregion

        #region Play
        public event Action OnSoundOptionsChanged;
        public event Action OnMusicOptionsChanged;

        /// <summary>
        /// 加载音效缓存并返回
        /// </summary>
        /// <param name="soundName">音効名</param>
        public Sound LoadSound(string soundName)
        {
            // Looks in effects before songs and returns the cached object without loading or
            // playing it.
            if (m_effects.ContainsKey(soundName))
            {
                return m_effects[soundName];
            }
            else if (m_songs.ContainsKey(soundName))
            {
                return m_songs[soundName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Only names already present in a map can play, and an unknown name returns null without
        /// loading anything. A song entry stored as null also ends in null.
        /// </summary>
        public Sound Play(string soundName, bool looped = false, bool forcePlay = false)
        {
            Sound player;
            if (m_effects.ContainsKey(soundName))
            {
                player = PlayEffect(soundName, looped, forcePlay);
            }
            else if (m_songs.ContainsKey(soundName))
            {
                player = PlaySong(soundName, looped, forcePlay);
            }
            else
            {
                player = null;
            }
            return player;
        }

        /// <summary>
        /// Names found in neither map are ignored.
        /// </summary>
        public void Stop(string soundName)
        {
            if (m_effects.ContainsKey(soundName))
            {
                m_effects[soundName].Stop();
            }
            else if (m_songs.ContainsKey(soundName))
            {
                m_songs[soundName].Stop();
            }
        }

        /// <summary>
        /// 停止*所有*音乐
        /// </summary>
        public void StopAll()
        {
            // Songs stop first, then effects; each Stop raises OnPlayingFinished, so stopping a
            // part of a chain started by Play(params) starts the part after it.
            foreach (var sound in m_songs.Values)
            {
                if (sound != null)
                {
                    sound.Stop();
                }
            }
            foreach (var sound in m_effects.Values)
            {
                sound.Stop();
            }
        }

        /// <summary>
        /// Returns the cached effect when there is one; otherwise it loads the SoundResource,
        /// builds a Sound around a new SoundPlayer and caches it under the same name.
        /// </summary>
        private Sound LoadEffect(String effectName)
        {
            Sound result;
            m_effects.TryGetValue(effectName, out result);
            if (result != null)
            {
                return result;
            }
            result = new Sound(
              m_contentManager.Load<SoundResource>(effectName),
              new SoundPlayer(Game.AudioSupport, Game.Platform.GameThreadEnvironment)
              {
                  SoundResource = m_contentManager.Load<SoundResource>(effectName)
              });
            m_effects[effectName] = result;
            return result;
        }

        private Sound LoadSong(String songName)
        {
            Sound result = null;
            m_songs.TryGetValue(songName, out result);
            if (result != null)
            {
                return result;
            }
            // The stream is handed to the decoder and not disposed here. A missing song
            // stores null, so later calls try again.
            var stream = m_storage.Value.OpenStream(songName);
            if (stream != null)
            {
                var songPlayer = new StreamingPlayer(Game.AudioSupport, Game.Platform.GameThreadEnvironment);
                songPlayer.Decoder = OggVorbisDecoder.CreateOggVorbisDecoder(stream, 2048);
                result = new Sound(songPlayer, null);
            }
            m_songs[songName] = result;
            return result;
        }

        private Sound PlayEffect(string effectName, bool looped = false, bool forcePlay = false)
        {
            // LoadEffect returns the cached Sound or creates and caches a new one.
            var source = LoadEffect(effectName);
            // Looped and ForcePlay are set from the arguments on every play.
            source.Looped = looped;
            source.ForcePlay = forcePlay;
            source.Play();
            return source;
        }


        /// <summary>
        /// Returns null without playing when the song's stream could not be opened.
        /// </summary>
        private Sound PlaySong(String songName, bool looped = false, bool forcePlay = false)
        {
            var source = LoadSong(songName);
            if (source != null)
            {
                source.Looped = looped;
                source.ForcePlay = forcePlay;
                source.Play();
            }
            return source;
        }

        /// <summary>
        /// The current chain's sounds in play order; each chain call replaces the list.
        /// </summary>
        private List<Sound> m_anticipationSoundsStartParts;
        /// <summary>
        /// Removers for the OnPlayingFinished handlers that the last chain added; they run before a
        /// new chain is built.
        /// </summary>
        private List<Action> m_anticipationUnsubscribes = new List<Action>();
        private IDisposable soundChangedSubscriber;

        /// <summary>
        /// 顺序播放所有音乐
        /// </summary>
        public IEnumerable<Sound> Play(params String[] sounds)
        {
            // A null array returns null and leaves any earlier chain in place.
            if (sounds != null)
            {
                foreach (Action unsubscribe in m_anticipationUnsubscribes)
                {
                    unsubscribe();
                }
                m_anticipationUnsubscribes.Clear();
                m_anticipationSoundsStartParts = new List<Sound>();

                // Names found in neither map are skipped, so the chain can be shorter than the
                // arguments. For "a", "x", "b" with x unknown, a plays and then b.
                foreach (string soundName in sounds)
                {
                    if (m_effects.ContainsKey(soundName))
                    {
                        m_anticipationSoundsStartParts.Add(LoadEffect(soundName));
                    }
                    else if (m_songs.ContainsKey(soundName))
                    {
                        m_anticipationSoundsStartParts.Add(LoadSong(soundName));
                    }
                }

                // Links each part to the next one. With three parts, part 0's finish plays part 1
                // and part 1's finish plays part 2; the last part gets no handler.
                for (int i = 0, len = m_anticipationSoundsStartParts.Count - 1; i < len; i++)
                {
                    // Declared inside the loop so each closure captures its own index instead of
                    // the loop variable.
                    int nextIndex = i + 1;

                    // The handler indexes the list of this call, and a later chain call removes
                    // it. Sound.Stop also raises OnPlayingFinished, so stopping a
                    // part starts the next one.
                    var parts = m_anticipationSoundsStartParts;
                    var part = parts[i];
                    Action handler = () => parts[nextIndex].Play();
                    part.OnPlayingFinished += handler;
                    m_anticipationUnsubscribes.Add(() => part.OnPlayingFinished -= handler);
                }
                if (m_anticipationSoundsStartParts.Count > 0)
                {
                    // Only the first part is started here; the others follow through the handlers.
                    m_anticipationSoundsStartParts[0].Play();
                }

                // Returns the same list that the handlers index into.
                return m_anticipationSoundsStartParts;
            }
            return null;
        }
        #endregion
    }
}
