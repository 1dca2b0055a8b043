namespace ReelsEngine.BaseGame
{
	/// <summary>
	/// Base of the builders of a game's action plans, so the game environment can hold any of them
	/// and hand out the one a game asks for.
	/// </summary>
	public abstract class AbstractActionPlanBuilder
	{
	}
}
