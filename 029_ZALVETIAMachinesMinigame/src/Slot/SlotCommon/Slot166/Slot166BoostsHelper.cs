namespace ZALVETIA.Machines.Slot.SlotCommon.Slot166
{
    /// <summary>
    /// The kinds of boost that a pick of slot 166's progressive bonus reveals, by the server's boost type: a wheel boost
    /// unlocks the wheel its value names, a coins boost doubles the wheels' coin sectors, a stars boost adds a star to
    /// their star sectors. The type names and the state ids ("{type}_{value}") are this project's own.
    /// </summary>
    public static class Slot166BoostsHelper
    {
        public const string WheelBoost = "wheel";
        public const string CoinsBoost = "coins";
        public const string StarsBoost = "stars";

        public static bool IsWheelBoost(string boostType) => boostType == WheelBoost;

        public static bool IsStarsBoost(string boostType) => boostType == StarsBoost;

        /// <summary>The order the boosts are shown in, lowest first: the wheels unlocked, then the coins, then the stars.</summary>
        public static int GetPriority(string boostType, double boostValue)
        {
            return IsWheelBoost(boostType) ? 0 : IsStarsBoost(boostType) ? 2 : 1;
        }

        /// <summary>The state a boost's item shows, by its type and value (e.g. "wheel_2").</summary>
        public static string GetBoostId(string boostType, double boostValue)
        {
            return $"{boostType}_{(int) boostValue}";
        }
    }
}
