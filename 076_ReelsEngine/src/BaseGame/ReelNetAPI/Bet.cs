/*
 * Value type pairing a bet's identifier with its value.
 */
namespace ReelsEngine.BaseGame.ReelNetAPI {
	public struct Bet {
		public int Id;
		public int Value;
	}
}
