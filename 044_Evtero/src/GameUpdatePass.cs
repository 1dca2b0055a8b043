namespace Evtero
{
	/// <summary>
	/// Passe of updating timestep of game state.
	/// </summary>
	public class GameUpdatePass : AbstractPass
	{
		/// <summary>
		/// The game whose Update is called once for each time this pass runs.
		/// </summary>
		private readonly Game _game;

		public GameUpdatePass(Game game)
		{
			_game = game;
		}

		public override void Do(GameTime time)
		{
			// Passes the frame's time straight through, so the step length is decided by whoever
			// drives the passes.
			_game.Update(time);
		}

	}
}
