/*
 * Plays audio through a player whose volume follows the sound model's world volume on every
 * update. A frame-pulse monitor built on the game's end-of-frame pulse pauses and resumes the
 * player through event handlers. In Default life mode Play starts that monitor, and Stop always
 * stops it. Play returns false before initialization. Deinitialization stops playback, and
 * disposal also disposes the player and unhooks the handlers. SoundSceneObject uses a SoundPlayer
 * that loads a named sound resource from a content manager on initialization.
 */
using Evtero.AudioPlayers;
using Evtero.Audio;
using Evtero.Components;
using Evtero.Content;
using Evtero.Models;

namespace Evtero.Scene.V2
{
	public class SoundPlayerSceneObject : SoundModelSceneObject
	{		
		private readonly MonitorFramePulse _framePulse;
		private readonly ComponentLifeMode _mode;
		private bool _loop;
		public readonly AbstractPlayer Player;

		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
		public static readonly MethodMap MethodMap = RegisterMethods(new MethodMap());

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		public override MethodMap GetMethodMap()
		{
			return MethodMap;
		}

		protected static Evtero.Components.MethodMap RegisterMethods(Evtero.Components.MethodMap map)
		{
			map.Register<SoundPlayerSceneObject>("Play", o => o.Play());
			map.Register<SoundPlayerSceneObject>("Stop", o => o.Stop());
			return SceneObject.RegisterMethods(map);
		}

		protected static Evtero.Components.PropertyMap RegisterProperties(Evtero.Components.PropertyMap map)
		{
			map.Register<SoundPlayerSceneObject, bool>("Loop",
				(o, v) => o.Loop = v,
				o => o.Loop);

			map.Register<SoundPlayerSceneObject, int>("Category",
				(o, v) => o.Player.VoiceCategory = (VoiceCategory)v,
				o => (int)o.Player.VoiceCategory);

			return SoundModelSceneObject.RegisterProperties(map);
		}

		protected SoundPlayerSceneObject(Game game, AbstractPlayer player, ComponentLifeMode mode) : base(game)
		{
			Player = player;
			_mode = mode;
			_framePulse = new MonitorFramePulse(game.EndFramePulse);
			_framePulse.PausePulsate += OnPausePulse;
			_framePulse.ResumePulsate += OnResumePulse;
			Pulser = _framePulse;
		}

		public bool Loop
		{
			get{ return _loop; }
			set
			{
				Player.Looping = value;
				_loop = value;
			}
		}

		public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel, AbstractModel[] customModels)
		{
			base.Update(time, transformModel, colorModel, customModels);
			// Runs after base.Update so WorldVolume already includes the ancestors' volume for
			// this frame.
			Player.Volume = SoundModel.WorldVolume;
		}

		public bool Play()
		{
			if (IsInitialized)
			{
				// In other life modes the monitor is not started here, so it only pauses and
				// resumes playback in Default mode.
				if(_mode == ComponentLifeMode.Default)
					_framePulse.StartMonitor();
				return Player.Play();
			}
			else
			{
				return false;
			}
		}

		public void Stop()
		{
			Player.Stop();
			_framePulse.StopMonitor();
		}

		private void OnPausePulse()
		{
			Player.Pause();
		}

		private void OnResumePulse()
		{
			Player.Resume();
		}

		protected override void OnDeinitialize()
		{
			base.OnDeinitialize();
			// Runs after base deinitialization, halting both the player and the monitor.
			Stop();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			Player.Dispose();
			_framePulse.PausePulsate -= OnPausePulse;
			_framePulse.ResumePulsate -= OnResumePulse;
		}
	}

	public class SoundSceneObject : SoundPlayerSceneObject
	{
		public readonly IContentManager ContentManager;

		public string SoundName;

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		protected static Evtero.Components.PropertyMap RegisterProperties(Evtero.Components.PropertyMap map)
		{
			map.Register<SoundSceneObject, string>("SoundName",
				(o, v) => o.SoundName = v,
				o => o.SoundName);

			return SoundPlayerSceneObject.RegisterProperties(map);
		}


		public static readonly PropertyMap PropertyMap =
			RegisterProperties(new PropertyMap());

		/// <summary>
		/// Default life mode is used unless a caller passes another. The SoundPlayer is built from
		/// the game's audio support and game-thread environment.
		/// </summary>
		public SoundSceneObject(Game game, IContentManager contentManager, ComponentLifeMode mode = ComponentLifeMode.Default) : base(game, new SoundPlayer(game.AudioSupport, game.Platform.GameThreadEnvironment),mode)
		{
			ContentManager = contentManager;
		}

		public SoundPlayer SoundPlayer
		{
			// Yields null if Player is not a SoundPlayer; this class's constructor always supplies
			// one.
			get { return Player as SoundPlayer; }
		}
		
		protected override void OnInitialize()
		{
			base.OnInitialize();
			// SoundName is not checked here, so it must be set before the object initializes.
			SoundPlayer.SoundResource = ContentManager.Load<SoundResource>(SoundName);
		}
	}

}
