using System.Collections.Generic;

namespace Evtero
{
	/// <summary>
	/// Pulses every registered frame pulse once a frame with the frame's step in milliseconds.
	/// </summary>
	public class FramePulsePass : AbstractPass
	{
		private readonly List<IManualFramePulse> _pulses = new List<IManualFramePulse>();
		private readonly List<IManualFramePulse> _snapshot = new List<IManualFramePulse>();

		public void Add(IManualFramePulse pulse)
		{
			if (pulse != null && !_pulses.Contains(pulse))
				_pulses.Add(pulse);
		}

		public void Remove(IManualFramePulse pulse) => _pulses.Remove(pulse);

		public override void Do(GameTime time)
		{
			// A pulse may add or remove pulses; the frame runs over the list as it was.
			_snapshot.AddRange(_pulses);
			float milliseconds = time.ElapsedMilliseconds;
			for (int i = 0; i < _snapshot.Count; i++)
				_snapshot[i].Pulsate(time.FrameId, milliseconds);
			_snapshot.Clear();
		}
	}
}
