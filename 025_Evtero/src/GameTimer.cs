using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evtero
{
	/// <summary>
	/// Waits and timers measured in game time: the milliseconds a frame pulse carries, so a paused or
	/// slowed pulse holds them back. With no pulse they run on the clock, and a timer raises Elapsed
	/// through the synchronization context it was started on (the game thread's, when started there).
	/// </summary>
	public class GameTimer : IDisposable
	{
		public enum TimerMode
		{
			// Elapsed once, then the timer stops.
			Single,
			Countdown = Single,
			OneTime = Single,
			OneShot = Single,
			Oneshot = Single,
			Delayed = Single,
			// Elapsed every interval until stopped.
			Loop,
			// The mini games' names for the same.
			Continuous = Loop,
			Repeat = Loop,
			// 450's character's idle animation's name for the same.
			Repeatedly = Loop
		}

		private readonly IFramePulse _pulse;
		private readonly TimerMode _mode;
		private int _interval;
		private int? _firstInterval;
		private float _elapsed;
		private bool _running;
		private Timer _clock;
		private SynchronizationContext _context;

		public event Action Elapsed;

		public GameTimer(int milliseconds) : this(milliseconds, null, TimerMode.Single)
		{
		}

		public GameTimer(int milliseconds, TimerMode mode) : this(milliseconds, null, mode)
		{
		}

		/// <summary> An interval given in fractional milliseconds, taken whole. </summary>
		public GameTimer(float milliseconds, TimerMode mode) : this((int)milliseconds, null, mode)
		{
		}

		public GameTimer(float milliseconds, IFramePulse pulse, TimerMode mode) : this((int)milliseconds, pulse, mode)
		{
		}

		/// <summary> A loop whose first elapse comes after the first interval, the next ones after the interval. </summary>
		public GameTimer(int firstMilliseconds, int milliseconds, IFramePulse pulse) : this(milliseconds, pulse, TimerMode.Loop)
		{
			_firstInterval = firstMilliseconds;
		}

		public GameTimer(int milliseconds, IFramePulse pulse, TimerMode mode = TimerMode.Single)
		{
			_interval = milliseconds;
			_pulse = pulse;
			_mode = mode;
		}

		/// <summary>
		/// Counts from 0; a running timer goes on as it is.
		/// </summary>
		public void Start()
		{
			if (_running)
				return;
			_running = true;
			_elapsed = _interval - (_firstInterval ?? _interval);
			if (_pulse != null)
			{
				_pulse.FramePulsate += OnPulse;
				return;
			}
			_context = SynchronizationContext.Current;
			int period = _mode == TimerMode.Loop ? Math.Max(_interval, 1) : Timeout.Infinite;
			_clock = new Timer(_ => OnClock(), null, Math.Max(_firstInterval ?? _interval, 0), period);
		}

		public void Stop()
		{
			if (!_running)
				return;
			_running = false;
			if (_pulse != null)
				_pulse.FramePulsate -= OnPulse;
			_clock?.Dispose();
			_clock = null;
		}

		/// <summary>
		/// A new interval, counted again from 0 when the timer runs.
		/// </summary>
		public void ResetTo(int milliseconds)
		{
			bool running = _running;
			Stop();
			_interval = milliseconds;
			if (running)
				Start();
		}

		public void Reset() => ResetTo(_interval);

		public void Dispose() => Stop();

		private void OnPulse(float frameTime)
		{
			_elapsed += frameTime;
			if (_elapsed < _interval)
				return;
			if (_mode == TimerMode.Loop)
				_elapsed -= _interval;
			else
				Stop();
			Elapsed?.Invoke();
		}

		private void OnClock()
		{
			if (_mode != TimerMode.Loop)
				Stop();
			if (_context != null)
				_context.Post(_ => Elapsed?.Invoke(), null);
			else
				Elapsed?.Invoke();
		}

		/// <summary>The same wait with its token named as 117's and 311's callers name it.</summary>
		public static Task Wait(int milliseconds, CancellationToken cancellationToken, IFramePulse pulse = null)
		{
			return Wait(milliseconds, pulse, cancellationToken);
		}

		/// <summary>The wait on a pulse with its token named as 311's bonus popup names it.</summary>
		public static Task Wait<TPulse>(int milliseconds, TPulse pulse, CancellationToken cancellationToken) where TPulse : IFramePulse
		{
			return Wait(milliseconds, pulse, token: cancellationToken);
		}

		public static Task Wait(int milliseconds, IFramePulse pulse = null, CancellationToken token = default)
		{
			if (pulse == null)
				return Task.Delay(Math.Max(milliseconds, 0), token);
			if (token.IsCancellationRequested)
				return Task.FromCanceled(token);
			if (milliseconds <= 0)
				return Task.CompletedTask;

			var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			var registration = default(CancellationTokenRegistration);
			float elapsed = 0;
			Action<float> onPulse = null;
			onPulse = frameTime =>
			{
				elapsed += frameTime;
				if (elapsed < milliseconds)
					return;
				pulse.FramePulsate -= onPulse;
				registration.Dispose();
				source.TrySetResult(true);
			};
			pulse.FramePulsate += onPulse;
			if (token.CanBeCanceled)
				registration = token.Register(() =>
				{
					pulse.FramePulsate -= onPulse;
					source.TrySetCanceled(token);
				});
			return source.Task;
		}
	}
}
