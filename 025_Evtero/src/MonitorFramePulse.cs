using System;

namespace Evtero
{
	/// <summary>
	/// A hand-driven frame pulse that, while monitoring, checks at each pulse of its source (the
	/// game's end of frame) whether it was pulsed itself during that frame: the first frame it was
	/// not raises PausePulsate, and the first pulse after that raises ResumePulsate. Sound players
	/// use it to pause with the part of the scene that drives them.
	/// </summary>
	public class MonitorFramePulse : ManualFramePulse
	{
		private readonly IFramePulse _source;
		private bool _monitoring;
		private bool _pulsedThisFrame;
		private bool _paused;

		public event Action PausePulsate;
		public event Action ResumePulsate;

		public MonitorFramePulse(IFramePulse source)
		{
			_source = source;
			FramePulsate += OnOwnPulsate;
		}

		public bool IsPaused => _paused;

		public void StartMonitor()
		{
			if (_monitoring)
				return;
			_monitoring = true;
			_pulsedThisFrame = true;
			_paused = false;
			_source.FramePulsate += OnSourcePulsate;
		}

		public void StopMonitor()
		{
			if (!_monitoring)
				return;
			_monitoring = false;
			_paused = false;
			_source.FramePulsate -= OnSourcePulsate;
		}

		private void OnOwnPulsate(float frameTime)
		{
			_pulsedThisFrame = true;
			if (_monitoring && _paused)
			{
				_paused = false;
				ResumePulsate?.Invoke();
			}
		}

		private void OnSourcePulsate(float frameTime)
		{
			if (!_pulsedThisFrame && !_paused)
			{
				_paused = true;
				PausePulsate?.Invoke();
			}
			_pulsedThisFrame = false;
		}
	}
}
