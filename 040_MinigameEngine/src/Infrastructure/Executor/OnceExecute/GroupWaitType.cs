namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{

	/// <summary>
	/// type of the mode of waiting for groups endind 
	/// </summary>
	public enum GroupWaitType
	{
		/// <summary>
		/// Specify that all action should be completed
		/// </summary>
		All,
		/// <summary>
		/// Specify that only the first action should be completed
		/// </summary>
		First,
		/// <summary>
		/// Specify that any action should be completed
		/// </summary>
		Any
	}
}
