/*
 * Scatter event data holding a game id, a win amount and an icon id, set only in the constructor.
 */
namespace ZALVETIA.Machines.VideoSlot
{
	public class ScatterEventArgs
	{

		public ScatterEventArgs(int gameId, long winAmount, int iconId)
		{
			GameId = gameId;
			WinAmount = winAmount;
			IconId = iconId;

		}
		public int GameId { get; private set; }
		public long WinAmount { get; private set; }
		public int IconId { get; private set; }

	}
}
