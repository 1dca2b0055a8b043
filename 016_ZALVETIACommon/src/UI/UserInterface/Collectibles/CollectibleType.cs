/*
 * Numeric identifiers for collectible chest, pot and package kinds. Each member has an explicit
 * number, so a member keeps its value if members are reordered.
 */
namespace ZALVETIA.Common.UI.UserInterface.Collectibles 
{
    public enum CollectibleType
    {
        /// <summary>
        /// Default is 0, which is also what default(CollectibleType) and an unset field of this
        /// type hold.
        /// </summary>
        Default = 0,
        BrownSack = 1,
        TravelCase = 2,
        SilverChest = 3,
        GoldChest = 4,
        EmeraldChest = 5,
        LeatherBag = 6,
        RubyChest = 7,
        MagicalChest = 8,
        LibertyChest = 9,
        ClayPot = 10,
        CeramicPot = 11,
        ClassicPot = 12,
        RoyalPot = 13,
        DivinePot = 14,
        PegasusPot = 15,
        OlympianPot = 16,
        BasicPot = 17,
        SacredPot = 18,
        EternalPot = 19,
        BlackFridayPot = 20,
        Package21 = 21,
        Package22 = 22,
        Package23 = 23,
        FenixChest = 24,
        JokerChest = 25,
        /// <summary>
        /// The numbering skips 26 and 27, so casting either number to CollectibleType gives a value
        /// with no named member.
        /// </summary>
        LoveChest = 28,
        DoubleFenixChest = 29,
        TripleFenixChest = 30,
        EternalChest = 31,
        CloverChest = 32,
        /// <summary>
        /// Numbers 33 to 39 have no member, so casting them yields unnamed values.
        /// </summary>
        GreenwoodChest = 40,
        TurquoiseChest = 41,
        LilacChest = 42,
        CrimsonChest = 43,
        EliteChest = 44,
        ImmortalChest = 45,
        GryphixChest = 46,
        EarthChest = 47,
        FourKingdomsEliteChest = 48,
        FireChest = 49,
        GoldenJokerChest = 50,
        MemorialDayChest = 51,
        MemorialDayChestElite = 52,
        SpringChest = 53,
        SummerChest = 54,
        SummerVIPChest = 55,
        WaterChest = 56,
        AirChest = 57,
        FourthOfJulyChestElite = 58,
        /// <summary>
        /// 59 has no member.
        /// </summary>
        SoldiersChest = 60,
        OfficersChest = 61,
        WarlordsChest = 62,
        SenatorsChest = 63,
        EmperorsChest = 64,
        RoyalEliteChest = 65,
        PowerChest = 66,
        WisdomChest = 67,
        RichesChest = 68,
        CleopatraChest = 69,
        LantavexChest = 70,
        CentaurChest = 71,
        CruiseChest = 72
    }
}
