namespace MinigameEngine.Infrastructure
{
	/// <summary>
	/// Keys under which buttons components publish selection state into round messages, prefixed
	/// with the component name when it has one.
	/// </summary>
	public static class Constants 
	{
		/// <summary>
		/// The key for the selection info
		/// </summary>
		public const string SelectionInfo = "SelectionInfo";

		/// <summary>
		/// The key for start animation
		/// </summary>
		public const string StartRoundAnimation = "StartAnimation";

		/// <summary>
		/// The Key for finish animation
		/// </summary>
		public const string FinishRoundAnimation = "FinishAnimation";

		/// <summary>
		/// The key for all indexes of componenet 
		/// </summary>
		public const string AllIndexKey = "allIndex";
		/// <summary>
		/// The key for all id of componenet 
		/// </summary>
		public const string AllIdKey = "allId";
		/// <summary>
		/// The key for all current selected id of componenet 
		/// </summary>
		public const string CurrentSelectedIdKey = "currentSelectedId";
		/// <summary>
		/// The key for all selected items id of componenet 
		/// </summary>
		public const string AllSelectedIdKey = "allSelectedId";
		/// <summary>
		/// The key for all unselected items id of componenet 
		/// </summary>
		public const string NotSelectedIdKey = "notSelectedId";
		/// <summary>
		/// The key for the current selected item index of componenet 
		/// </summary>
		public const string CurrentSelectedIndexKey = "currentSelectedIndex";
		/// <summary>
		/// The key for selected items indexes of componenet 
		/// </summary>
		public const string AllSelectedIndexKey = "allSelectedIndex";
		/// <summary>
		/// The key for not selected items indexes of componenet 
		/// </summary>
		public const string NotSelectedIdexKey = "notSelectedIndex";
	}
}
