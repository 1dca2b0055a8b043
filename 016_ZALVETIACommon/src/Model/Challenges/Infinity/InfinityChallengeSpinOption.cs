using Evtero.Ext;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    /// <summary>
    /// Indicated the type of board progress.
    /// E.g. either it is a milestone or a reward.
    /// And insides it is some selection or multiselection.
    /// </summary>
    public enum InfinityChallengeSpinOption
    {
        /// <summary>
        /// Unknown is zero, so a default instance reads as Unknown instead of a real spot.
        /// </summary>
        [Value("UNKNOWN")]
        Unknown = 0,
        /// <summary>
        /// The values 1 to 4 split into mission and reward spots, with a Mega variant of each.
        /// </summary>
        [Value("MISSION")]
        Mission = 1,
        [Value("REWARD")]
        Reward = 2,
        [Value("MEGAMISSION")]
        MegaMission = 3,
        [Value("MEGAREWARD")]
        MegaReward = 4,
        [Value("GIFT")]
        Gift = 5,
        /// <summary>
        /// Chest kinds run from 6 to 10, and ticket sizes run from 11 to 15.
        /// </summary>
        [Value("CHEST_SACK")]
        ChestSack = 6,
        [Value("CHEST_BAG")]
        ChestBag = 7,
        [Value("CHEST_SILVER")]
        ChestSilver = 8,
        [Value("CHEST_GOLD")]
        ChestGold = 9,
        [Value("CHEST_EMERALD")]
        ChestEmerald = 10,
        [Value("TICKET_SMALL")]
        TicketSmall = 11,
        [Value("TICKET_MEDIUM")]
        TicketMedium = 12,
        [Value("TICKET_LARGE")]
        TicketLarge = 13,
        [Value("TICKET_XL")]
        TicketXl = 14,
        [Value("TICKET_XXL")]
        TicketXxl = 15,
        /// <summary>
        /// The fourteen collectibles take 16 to 29, so collectible N is 15 plus N.
        /// </summary>
        [Value("COLLECTIBLE_1")]
        Collectible1 = 16,
        [Value("COLLECTIBLE_2")]
        Collectible2 = 17,
        [Value("COLLECTIBLE_3")]
        Collectible3 = 18,
        [Value("COLLECTIBLE_4")]
        Collectible4 = 19,
        [Value("COLLECTIBLE_5")]
        Collectible5 = 20,
        [Value("COLLECTIBLE_6")]
        Collectible6 = 21,
        [Value("COLLECTIBLE_7")]
        Collectible7 = 22,
        [Value("COLLECTIBLE_8")]
        Collectible8 = 23,
        [Value("COLLECTIBLE_9")]
        Collectible9 = 24,
        [Value("COLLECTIBLE_10")]
        Collectible10 = 25,
        [Value("COLLECTIBLE_11")]
        Collectible11 = 26,
        [Value("COLLECTIBLE_12")]
        Collectible12 = 27,
        [Value("COLLECTIBLE_13")]
        Collectible13 = 28,
        [Value("COLLECTIBLE_14")]
        Collectible14 = 29,
        /// <summary>
        /// Finish is 30, and everything after it is a reward type that was added later.
        /// </summary>
        [Value("FINISH")]
        Finish = 30,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("SPIN")]
        Spin = 31,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("BIG_MEGA_WIN")]
        BigMegaWin = 32,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("MEGA_BIG_MEGA_WIN")]
        MegaBigMegaWin = 33,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("SPIN_WIN")]
        SpinWin = 34,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("MEGA_SPIN_WIN")]
        MegaSpinWin = 35,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("MYSTERY")]
        Mystery = 36,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("MEGA_MYSTERY")]
        MegaMystery = 37,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("MEGA_SPIN")]
        MegaSpin = 38,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("COIN")]
        Coin = 39,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("TRIPLE_QUATTRO_XP")]
        TripleQuattroXp = 40,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("EXPRESS_BONUS")]
        ExpressBonus = 41,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("DOUBLE_GIFTS")]
        DoubleGifts = 42,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("MEGA_BONUS")]
        MegaBonus = 43,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("BOOST_ME")]
        BoostMe = 44,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("CASH_BACK")]
        CashBack = 45,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Will keep both values SPECIAL_* and not SPECIAL_* for until mobile platform will updated his version.
        /// </summary>
        [Value("SKIP_CARD")]
        SkipCard = 46,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Both values will be kept. 
        /// </summary>
        [Value("SPECIAL_COIN")]
        SpecialCoin = 47,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Both values will be kept. 
        /// </summary>
        [Value("SPECIAL_TRIPLE_QUATTRO_XP")]
        SpecialTripleQuattroXp = 48,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Both values will be kept. 
        /// </summary>
        [Value("SPECIAL_EXPRESS_BONUS")]
        SpecialExpressBonus = 49,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Both values will be kept. 
        /// </summary>
        [Value("SPECIAL_DOUBLE_GIFTS")]
        SpecialDoubleGifts = 50,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Both values will be kept. 
        /// </summary>
        [Value("SPECIAL_MEGA_BONUS")]
        SpecialMegaBonus = 51,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Both values will be kept. 
        /// </summary>
        [Value("SPECIAL_BOOST_ME")]
        SpecialBoostMe = 52,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Both values will be kept. 
        /// </summary>
        [Value("SPECIAL_CASH_BACK")]
        SpecialCashBack = 53,

        /// <summary>
        /// CA-6629. CA. Infinity Challenge. Client changes due to changed magic values for Reward types.
        /// Both values will be kept. 
        /// </summary>
        [Value("SPECIAL_SKIP_CARD")]
        SpecialSkipCard = 54,
        
        /// <summary>
        /// CAI-9. CA. Infinity Challenges. New negative reward type of progress reducer
        /// </summary>
        [Value("PROGRESS_REDUCER")]
        ProgressReducer = 55
    }
}
