/*
 * Reels game whose balance update removes the free-spin multiplier from the win, and which exposes
 * the auto-spin count.
 */
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot67
{
	public class Slot67ReelsGame : ReelsEngine.BaseGame.BaseReelsGame
	{
		public Slot67ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0)
			: base(gameConfig, maxReSpinsQuantity)
		{
		}

		/// <summary>
		/// When the response multiplier is above 0, the win is divided by it before the base
		/// update; for example, a win of 300 with multiplier 3 credits 100.
		/// </summary>
		protected override void UpdateBalance(long winAmount, double freeSpinsAmount)
		{
			var actualWinAmount = winAmount;
			if (currentResponse.FreeSpinsMultiplier > 0)
			{
				actualWinAmount = (long)(winAmount/currentResponse.FreeSpinsMultiplier);
			}


			base.UpdateBalance(actualWinAmount, freeSpinsAmount);
		}
		public int GetAutoSpinsCount()
		{
			return (int)_autoSpinsCount;
		}
	}
}
