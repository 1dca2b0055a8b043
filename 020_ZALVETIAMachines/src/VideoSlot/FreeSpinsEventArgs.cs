/*
 * Free-spin event data holding a game id, a win amount and a rate status, each set only by the
 * constructor.
 */
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.VideoSlot
{
	public class FreeSpinsEventArgs
	{
		public FreeSpinsEventArgs(int gameId, long winAmount, RateStatus rateStatus)
		{
			GameId = gameId;
			WinAmount = winAmount;
			RateStatus = rateStatus;
		}

		public int GameId { get; private set; }

		public long WinAmount { get; private set; }

		public RateStatus RateStatus { get; private set; }
	}
}
