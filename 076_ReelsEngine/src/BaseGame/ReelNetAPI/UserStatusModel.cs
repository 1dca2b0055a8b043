/*
 * Plain record of the player's coin balance and experience, both held as doubles.
 */
namespace ReelsEngine.BaseGame.ReelNetAPI
{
	public class UserStatusModel
	{
		public double BalanceInCoins { get; set; }
		public double Experience { get; set; }
	}
}
