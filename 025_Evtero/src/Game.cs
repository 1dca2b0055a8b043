using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Audio;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Media;
using Evtero.Platform;
using Evtero.Threading;
using Evtero.Utils;

namespace Evtero
{
	/// <summary>
	/// The game: owns the platform's devices and the render and audio support built on them, and
	/// runs one frame each time the game view asks for one. A frame updates (queued actions, the
	/// frame pulses, the active children in order, post-update actions) and then renders (off-screen
	/// renderers, pending mip levels, then the visible children in draw order), and ends with the
	/// end-of-frame pulse.
	/// </summary>
	public class Game : Disposable
	{
		public readonly IPlatform Platform;
		public readonly IGameView GameView;
		public readonly IGraphicsDevice GraphicsDevice;
		public readonly IAudioDevice AudioDevice;
		public readonly RenderSupport RenderSupport;
		public readonly AudioSupport AudioSupport;
		public readonly MediaProviders MediaProviders;
		public readonly DisposeCollector DisposeCollector;
		public readonly Random Random;
		public readonly XorshiftRandom XorshiftRandom;

		/// <summary>
		/// Pulsed at the start of each update with the frame step in milliseconds.
		/// </summary>
		public readonly ManualFramePulse FramePulse;
		/// <summary>
		/// Pulsed once the frame has been updated and drawn.
		/// </summary>
		public readonly ManualFramePulse EndFramePulse;

		public readonly ActionCollectionPass NextFrameActionPass;
		public readonly FramePulsePass PulserPass;
		public readonly UpdateActionPass PostUpdatePass;
		public readonly RenderTargetPass RenderTargetPass;
		public readonly GenerateMipsPass GenerateMipsPass;

		private readonly GameTimeCalculator _timeCalculator;
		private readonly GameUpdatePass _updatePass;
		private readonly GameRenderPass _renderPass;
		private readonly ComponentCollection<GameComponent> _components;
		private readonly GameComponentCollection<GameComponent> _sortedChildren;
		private RenderContext _renderContext;
		private GameState _state;
		private bool _initialized;

		public event Action Initialized;
		public event Action Paused;
		public event Action Resumed;
		public event Action Exited;

		public Game(IPlatform platform, int seed)
		{
			Platform = platform;
			GameView = platform.GameView;
			GraphicsDevice = platform.GraphicsDevice;
			AudioDevice = platform.AudioDevice;
			DisposeCollector = new DisposeCollector();
			Random = new Random(seed);
			// Xorshift never leaves zero, so a zero seed is moved to 1.
			XorshiftRandom = new XorshiftRandom(seed == 0 ? 1 : seed);
			MediaProviders = new Evtero.Media.DefaultMediaProviders(platform);
			RenderSupport = new RenderSupport(this);
			AudioSupport = new AudioSupport(AudioDevice);

			FramePulse = new ManualFramePulse();
			EndFramePulse = new ManualFramePulse();
			NextFrameActionPass = new ActionCollectionPass();
			PulserPass = new FramePulsePass();
			PostUpdatePass = new UpdateActionPass();
			RenderTargetPass = new RenderTargetPass(this);
			GenerateMipsPass = new GenerateMipsPass(this);

			_timeCalculator = new GameTimeCalculator(GameView.RefreshRateDivider);
			_updatePass = new GameUpdatePass(this);
			_renderPass = new GameRenderPass(this);
			GameTime = new GameTime(0, TimeSpan.Zero, TimeSpan.Zero);

			_components = new ComponentCollection<GameComponent>(16);
			_sortedChildren = new GameComponentCollection<GameComponent>(_components);
			_components.ComponentAdded += OnChildAdded;
			_components.ComponentRemoved += OnChildRemoved;

			GameView.RenderFrame += OnRenderFrame;
			GameView.Paused += OnPaused;
			GameView.Resumed += OnResumed;
			GameView.Exited += OnExited;
		}

		public Game(IPlatform platform) : this(platform, Environment.TickCount)
		{
		}

		/// <summary>
		/// The time of the frame being run, or of the last one.
		/// </summary>
		public GameTime GameTime { get; private set; }

		/// <summary>
		/// How fast game time runs against real time (1 = real time, 0 = frozen).
		/// </summary>
		public float TimeScale
		{
			get => _timeCalculator.TimeScale;
			set => _timeCalculator.TimeScale = value;
		}

		/// <summary>
		/// Whether each frame advances the game's time by the view's fixed step (its refresh rate divider over 60 seconds)
		/// rather than by the time measured since the last frame.
		/// </summary>
		public bool IsFixedTimeStep
		{
			get => _timeCalculator.IsFixedTimeStep;
			set => _timeCalculator.IsFixedTimeStep = value;
		}

		public TimeSpan TotalTime => GameTime.TotalTime;

		public GameState GameState => _state;

		public bool IsInitialized => _initialized;

		public IThreadEnvironment GameThreadEnvironment => Platform.GameThreadEnvironment;

		/// <summary>
		/// The render context of the device, made at the first frame that draws.
		/// </summary>
		public RenderContext RenderContext => _renderContext ??= new RenderContext(RenderSupport, GraphicsDevice.ImmediateContext, GraphicsDevice.Info.Capabilities);

		public IReadOnlyList<GameComponent> Children => _components.All;

		public void AddChild(GameComponent child) => _components.Add(child);

		public async Task AddChildAsync(GameComponent child)
		{
			if (_initialized)
				await child.InitializeAsync();
			_components.Add(child);
		}

		public void RemoveChild(GameComponent child, ComponentRemoveMode mode = ComponentRemoveMode.Deinitialize) => _components.Remove(child, mode);

		public bool HasComponent(GameComponent component)
		{
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
			{
				if (ReferenceEquals(children[i], component))
					return true;
			}
			return false;
		}

		public bool CheckAccess() => Environment.CurrentManagedThreadId == GameThreadEnvironment.ManagedThreadId;

		/// <summary>
		/// Runs the action on the game thread, inline when already there.
		/// </summary>
		public void Marshal(Action action) => GameThreadEnvironment.Marshal(action);

		/// <summary>
		/// Initializes the children and hands control to the game view's loop.
		/// </summary>
		public void Run()
		{
			Start();
			GameView.Run();
		}

		/// <summary>
		/// Runs a single frame through the game view, starting the game first if needed.
		/// </summary>
		public void RunOneFrame()
		{
			Start();
			GameView.RunOneFrame();
		}

		public void Pause() => GameView.Pause();

		public void Resume() => GameView.Resume();

		public void Exit() => GameView.Exit();

		private void Start()
		{
			if (_initialized)
				return;
			_initialized = true;
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
			{
				children[i].Initialize();
				children[i].SetInUpdateRenderLoop(true);
			}
			_state = GameState.Running;
			_timeCalculator.Start();
			Initialized?.Invoke();
		}

		private void OnRenderFrame()
		{
			if (_state != GameState.Running)
				return;
			GameTime time = _timeCalculator.Calculate();
			GameTime = time;
			_updatePass.Do(time);
			_renderPass.Do(time);
			EndFramePulse.Pulsate(time.FrameId, time.ElapsedMilliseconds);
		}

		/// <summary>
		/// One update step: actions queued for this frame, the frame pulses, the active children
		/// in order, then the post-update actions.
		/// </summary>
		public virtual void Update(GameTime time)
		{
			NextFrameActionPass.Do(time);
			FramePulse.Pulsate(time.FrameId, time.ElapsedMilliseconds);
			PulserPass.Do(time);

			ref Components<GameComponent> active = ref _sortedChildren.ActiveComponents;
			var items = active.Collection;
			for (int i = 0, n = active.Count; i < n; i++)
				items[i].Update(time);

			PostUpdatePass.Do(time);
		}

		/// <summary>
		/// Draws one frame into the game view's target.
		/// </summary>
		public virtual void Render()
		{
			RenderContext context = RenderContext;
			RenderTargetPass.Do(GameTime);
			GenerateMipsPass.Do(GameTime);

			IDeviceContext deviceContext = context.DeviceContext;
			deviceContext.SetRenderTarget(null);
			deviceContext.ProjectionState = RenderSupport.DefaultProjectionState;
			deviceContext.RasterizerContext = RenderSupport.DefaultRasterizerContext;

			context.BatchStateManager.Begin();
			OnRenderFrame(context);
			context.BatchStateManager.End();
		}

		/// <summary>
		/// Draws the visible children in draw order.
		/// </summary>
		protected virtual void OnRenderFrame(RenderContext renderContext)
		{
			ref Components<GameComponent> visible = ref _sortedChildren.VisibleComponents;
			var items = visible.Collection;
			for (int i = 0, n = visible.Count; i < n; i++)
				items[i].Draw(renderContext);
		}

		private void OnChildAdded(GameComponent child)
		{
			if (_initialized)
			{
				child.Initialize();
				child.SetInUpdateRenderLoop(true);
			}
		}

		private void OnChildRemoved(GameComponent child, ComponentRemoveMode mode)
		{
			child.SetInUpdateRenderLoop(false);
			if (mode == ComponentRemoveMode.Deinitialize)
				child.Deinitialize();
			else if (mode == ComponentRemoveMode.Dispose)
				child.Dispose();
		}

		private void OnPaused()
		{
			if (_state != GameState.Running)
				return;
			_state = GameState.Paused;
			_timeCalculator.Pause();
			AudioDevice?.Pause();
			Paused?.Invoke();
		}

		private void OnResumed()
		{
			if (_state != GameState.Paused)
				return;
			_state = GameState.Running;
			_timeCalculator.Resume();
			AudioDevice?.Resume();
			Resumed?.Invoke();
		}

		private void OnExited()
		{
			_state = GameState.Terminated;
			_timeCalculator.Stop();
			Exited?.Invoke();
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposing)
				return;
			GameView.RenderFrame -= OnRenderFrame;
			GameView.Paused -= OnPaused;
			GameView.Resumed -= OnResumed;
			GameView.Exited -= OnExited;
			_components.RemoveAll(ComponentRemoveMode.Dispose);
			_renderContext?.Dispose();
			RenderSupport.Dispose();
			AudioSupport.Dispose();
		}
	}
}
