namespace MinigameEngine.Infrastructure.Enums
{
	/// <summary>
	/// Describes the component types thats is available to use in the round game  
	/// </summary>
	public enum ComponentType
	{
		/// <summary>
		/// Specify the ButtonSet component type
		/// </summary>
		ButtonSet,

		/// <summary>
		/// The other name of a touchable button set.
		/// </summary>
		Touchable = ButtonSet,

		/// <summary>
		/// The older engine's name of a button set (MiniGame25's rounds).
		/// </summary>
		Buttons = ButtonSet,

		/// <summary>
		/// Specify the share component type
		/// </summary>
		Share,

		/// <summary>
		/// Specify the necessity to calculate the round win 
		/// </summary>
		TotalWin,

		/// <summary>
		/// No case exists for these in TouchableFactory, so creating them there throws.
		/// </summary>
		Paytable,
		Picks,
		EndGame
	}
}
