namespace MinigameEngine.Infrastructure.Enums
{
	/// <summary>
	/// Describe all possible behaviour for mini game components
	/// e.g allows to provide configuration behaviour
	///     for components which have a lot of configuration methods to initialize it
	///     </summary>
	public enum BehaviourType
	{
		/// <summary>
		/// The static behaviour of component [Default]
		/// </summary>
		Static,
		/// <summary>
		/// The dynamic component behaviour
		/// </summary>
		Dynamic,
	}
}
