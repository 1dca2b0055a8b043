namespace MinigameEngine.Infrastructure.Executor
{
	/// <summary>
	/// Describe all possible types of actions e.g.
	/// it's a name of node tag in round configuration that describes the action to execute
	/// </summary>
	public enum ExecuteType
	{
		/// <summary>
		/// Values name the node tags of configured actions, so renaming one changes which tag is
		/// recognised.
		/// </summary>
		State,
		DynamicAction,
		EmptyAction,
		PropertyAction,
		ComponentAction,
		ButtonComponentAction,
		Sound,
		AddComponentAction,
		RemoveComponentAction,
		IncrementAction,
		CounterAction,
		MoveElementAction,
		RotateElementAction,
		ComponentTransition
	}
}
