using Evtero.Actions.Interval;

namespace ReelsEngine.BaseGame
{
	/// <summary>
	/// Waits, whatever the time, until Skip is set by whoever it waits for.
	/// </summary>
	public class WaitAction : AbstractIntervalAction
	{
		public bool Skip { get; set; }

		protected override bool Update(float elapsedtime, float lastupdatetime)
		{
			return Skip;
		}
	}
}
