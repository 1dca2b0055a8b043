using Evtero.Ext;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    /// <summary>
    /// Type of the award available on the Infinity Challenges.
    /// </summary>
    /// <remarks>
    /// CA-6629 CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
    /// All reward types except COINS will be changed to something like SPECIAL_COIN.
    /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
    /// </remarks>
    public enum InfinityChallengeRewardType
    {
        /// <summary>
        /// Coins is zero, so a default or unset reward type reads as Coins.
        /// </summary>
        [Value("COINS")]
        Coins = 0,
        [Value("SKIP_MISSION")]
        SkipMission = 1,
        [Value("TRIPLE_XP")]
        TripleXp = 2,
        [Value("QUAD_XP")]
        QuadXp = 3,
        [Value("BOOST_ME")]
        BoostMe = 4,
        /// <summary>
        /// The same Value strings appear in InfinityChallengeSpinOption with different numbers, so
        /// the text form and the number are not interchangeable between the two enums.
        /// </summary>
        [Value("EXPRESS_BONUS")]
        ExpressBonus = 5,
        [Value("DOUBLE_GIFTS")]
        DoubleGifts = 6,
        [Value("CASHBACK")]
        Cashback = 7,
        [Value("CASHBACK_WIZARD")]
        CashbackWizard = 8,
        [Value("ULTRA_BOOST_ME")]
        UltraBoostMe = 9,
        [Value("MEGA_BONUS")]
        MegaBonus = 10, 
    }
}
