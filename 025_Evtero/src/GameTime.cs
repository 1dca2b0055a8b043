using System;

namespace Evtero
{
	/// <summary>
	/// One frame's timing: which frame it is, the time since the game started, and the step
	/// this frame advances by (already clamped and scaled by GameTimeCalculator).
	/// </summary>
	public class GameTime
	{
		/// <summary>
		/// The first frame, with no time gone: an update that moves nothing on.
		/// </summary>
		public static readonly GameTime Zero = new GameTime(0, TimeSpan.Zero, TimeSpan.Zero);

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
