using System;
using System.Collections.Generic;

namespace Evtero
{
	/// <summary>
	/// Runs each queued update once, with the frame's time, after the game's components updated.
	/// </summary>
	public class UpdateActionPass : AbstractPass
	{
		private List<Action<GameTime>> _pending = new List<Action<GameTime>>();
		private List<Action<GameTime>> _running = new List<Action<GameTime>>();

		public void Add(Action<GameTime> action)
		{
			if (action == null)
				return;
			lock (_pending)
			{
				_pending.Add(action);
			}
		}

		public override void Do(GameTime time)
		{
			lock (_pending)
			{
				(_pending, _running) = (_running, _pending);
			}
			try
			{
				for (int i = 0; i < _running.Count; i++)
					_running[i](time);
			}
			finally
			{
				_running.Clear();
			}
		}
	}
}
