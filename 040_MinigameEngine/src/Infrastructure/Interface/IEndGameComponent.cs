namespace MinigameEngine.Infrastructure.Interface
{
	/// <summary>
	/// A round component whose presence makes any selection in the round end the game.
	/// </summary>
	public interface IEndGameComponent : IRoundComponent
	{
	}
}
