using System;

namespace MinigameEngine.Infrastructure.Messaging
{
	/// <summary>
	/// A round has handled its messages and waits for the player.
	/// </summary>
	public class RoundReadyEventArgs : EventArgs
	{
		public RoundReadyEventArgs(int roundIndex, IRoundMessage roundMessage)
		{
			RoundIndex = roundIndex;
			RoundMessage = roundMessage;
		}

		public int RoundIndex { get; private set; }

		public IRoundMessage RoundMessage { get; private set; }

		/// <summary>
		/// The round's message under the other version's name.
		/// </summary>
		public IRoundMessage RoundContext => RoundMessage;
	}
}
