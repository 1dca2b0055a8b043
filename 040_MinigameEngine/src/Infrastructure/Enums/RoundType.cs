namespace MinigameEngine.Infrastructure.Enums
{
	/// <summary>
	/// Describes the type of current round  
	/// </summary>
	public enum RoundType
	{
		/// <summary>
		/// Specify that scene of round must be display as child of the current scene of the game
		/// </summary>
		Scene,

		/// <summary>
		/// The other name of a plain scene round.
		/// </summary>
		Normal = Scene,
		/// <summary>
		/// Specify that scene of round must be display as popup
		/// </summary>
		Popup,
		/// <summary>
		/// A round whose touches go to the game as selections (the older engine's rounds)
		/// </summary>
		Selection
	}
}
