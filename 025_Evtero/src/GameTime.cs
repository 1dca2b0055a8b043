using System;

namespace Evtero
{
	/// <summary>
	/// One frame's timing: which frame it is, the time since the game started, and the step
	/// this frame advances by (already clamped and scaled by GameTimeCalculator).
	/// </summary>
	public class GameTime
	{
		public readonly uint FrameId;
		public readonly TimeSpan TotalTime;
		public readonly TimeSpan ElapsedTime;

		public GameTime(uint frameId, TimeSpan totalTime, TimeSpan elapsedTime)
		{
			FrameId = frameId;
			TotalTime = totalTime;
			ElapsedTime = elapsedTime;
		}

		public float ElapsedSeconds => (float)ElapsedTime.TotalSeconds;

		/// <summary>
		/// The step in milliseconds, the unit frame pulses carry (actions count their durations
		/// in it).
		/// </summary>
		public float ElapsedMilliseconds => (float)ElapsedTime.TotalMilliseconds;
	}
}
