/*
 * Trail reward kinds with codes 0 to 10 and upper-case Value strings.
 */
using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.Trail {
	/// <summary>
	/// Type of the award available on the Treasure Hunt
	/// </summary>
	public enum TrailRewardType {
		[Value("COINS")] Coins = 0,
		[Value("TRIPLE_XP")] TripleXp = 1,
		[Value("QUAD_XP")] QuadXp = 2,
		[Value("BOOST_ME")] BoostMe = 3,
		[Value("EXPRESS_BONUS")] ExpressBonus = 4,
		[Value("DOUBLE_GIFTS")] DoubleGifts = 5,
		[Value("CASHBACK")] Cashback = 6,
		[Value("CASHBACK_WIZARD")] CashbackWizard = 7,
		[Value("ULTRA_BOOST_ME")] UltraBoostMe = 8,
		[Value("MEGA_BONUS")] MegaBonus = 9,
		/// <summary>
		/// DoubleXp is last at 10; the other names and strings also appear in
		/// InfinityChallengeRewardType, but from TripleXp on their codes there are one higher.
		/// </summary>
		[Value("DOUBLE_XP")] DoubleXp = 10
	}
}
