using System;
using System.Collections.Generic;
using Evtero.Threading;

namespace Evtero
{
	/// <summary>
	/// Runs each queued action once, on the next frame. Actions queued while the pass runs wait for
	/// the frame after. Awaiting the pass continues an async method on the next frame.
	/// </summary>
	public class ActionCollectionPass : AbstractPass
	{
		private List<Action> _pending = new List<Action>();
		private List<Action> _running = new List<Action>();

		public void Add(Action action)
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
				{
					_running[i]();
				}
			}
			finally
			{
				_running.Clear();
			}
		}

		public ActionPassAwaiter GetAwaiter() => new ActionPassAwaiter(this);
	}
}
