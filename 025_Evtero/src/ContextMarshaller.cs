using System;

namespace Evtero
{
	/// <summary>
	/// Queues work for the game thread from wherever it is raised (decoder threads, platform
	/// callbacks); it runs there later, never inline.
	/// </summary>
	public static class ContextMarshaller
	{
		public static void MarshalAsync(Game game, Action action) => game.GameThreadEnvironment.MarshalAsync(action);

		public static void MarshalAsync<T>(Game game, Action<T> action, T state) => game.GameThreadEnvironment.MarshalAsync(action, state);
	}
}
