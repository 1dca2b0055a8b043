namespace Evtero
{
	/// <summary>
	/// Passe of creation a new frame of game.
	/// </summary>
	public class GameRenderPass : AbstractPass
	{
		/// <summary>
		/// The game whose Render is called each time this pass runs.
		/// </summary>
		private readonly Game _game;

		public GameRenderPass(Game game)
		{
			_game = game;
		}

		public override void Do(GameTime time)
		{
			// Time is not passed on, so drawing depends only on state left by the last update.
			_game.Render();
		}

	}
}
