using System;
using ReelsEngine.BaseGame.Config;

namespace ReelsEngine.BaseGame
{
	/// <summary>
	/// Base of the reels games: holds the game's configuration and, once the game is created, the
	/// environment it plays in, whose game logic the derived game fills with its flow.
	/// </summary>
	public abstract class AbstractReelsGame : IDisposable
	{
		public IGameConfig GameConfig { get; }

		public GameEnvironment GameEnvironment { get; private set; }

		protected AbstractReelsGame(IGameConfig gameConfig)
		{
			GameConfig = gameConfig;
		}

		/// <summary>
		/// Takes the environment and builds the game flow on its game logic, which is made here
		/// when the environment brings none.
		/// </summary>
		protected virtual void CreateGame(GameEnvironment environment)
		{
			GameEnvironment = environment;
			var made = environment.GameLogic == null;
			if (made)
				environment.GameLogic = new BaseGameLogic();
			CreateGameLogic();
			// A machine whose game state machine plays its spins plays their lines there: its idle plays none (it drew the
			// start's spin's lines on the first engine's reels and line model: a multi-engine slot's, over its whole view, out
			// of their range); and it asks for them there: the recoveries that the start tells go on to no spin (the free
			// spins' started the first engine's spin, the reels turning and the footer busy as the machine opened).
			if (made && environment.AbstractGameStateMachine != null)
			{
				var logic = environment.GameLogic;
				logic.Idle.EnterAction = null;
				foreach (var toRequest in new[] { logic.FreeSpinRecoveryToMakeRequest, logic.ReSpinRecoveryToMakeRequest, logic.LastReSpinToMakeRequest, logic.ReSpinToMakeRequest })
					toRequest.SourceState = null;
			}
		}

		protected abstract void CreateGameLogic();

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
