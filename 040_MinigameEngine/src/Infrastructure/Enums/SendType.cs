namespace MinigameEngine.Infrastructure.Enums
{
	/// <summary>
	/// describes the send type token.
	/// Tokens should be send to server
	/// </summary>
	public enum SendType
	{
		/// <summary>
		/// Default value, with no token to send.
		/// </summary>
		None,
		/// <summary>
		/// Sending index 
		/// </summary>
		Index,
		/// <summary>
		/// Sending count
		/// </summary>
		Count,
		/// <summary>
		/// Sending signal to finish a game
		/// </summary>
		FinishGame,
		/// <summary>
		/// Sending signal to call a action popup close
		/// </summary>
		ClosePopup,
		/// <summary>
		/// Sending signal to go on to the next round
		/// </summary>
		GoToNextRound,
		/// <summary>
		/// A selection the game makes by itself (the other version's name), nothing to send for it
		/// </summary>
		Auto,
		/// <summary>
		/// A selection the game maps to its own value before sending (the other version's name)
		/// </summary>
		Local
	}
}
