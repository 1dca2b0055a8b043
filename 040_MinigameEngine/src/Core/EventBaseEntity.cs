using System;

namespace MinigameEngine.Core
{
	/// <summary>
	/// Base of the engine's entities that raise events with themselves as the sender.
	/// </summary>
	public abstract class EventBaseEntity
	{
		protected void RaiseEvent(EventHandler handler, EventArgs args)
		{
			handler?.Invoke(this, args);
		}

		protected void RaiseEvent<T>(EventHandler<T> handler, T args)
		{
			handler?.Invoke(this, args);
		}
	}
}
