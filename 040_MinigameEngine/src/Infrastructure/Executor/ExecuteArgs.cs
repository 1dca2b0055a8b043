using System;

namespace MinigameEngine.Infrastructure.Executor
{
	/// <summary>
	/// Names the execute element that has run to its end.
	/// </summary>
	public class ExecuteArgs : EventArgs
	{
		public ExecuteArgs(string element)
		{
			Element = element;
		}

		public string Element { get; private set; }
	}
}
