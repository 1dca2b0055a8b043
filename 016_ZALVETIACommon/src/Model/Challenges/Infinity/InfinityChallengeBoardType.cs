/*
 * Lists the Infinity Challenge boards, each with an integer code and a Value string. Boards come
 * in consecutive runs under the headings in their summaries: Christmas 30–35, Valentine 36–41,
 * Spring 42–47, Four Elements 48–51, Octopus Treasure 52–58 and Set in Stone 59–64.
 */
using Evtero.Ext;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    public enum InfinityChallengeBoardType
    {
        /// <summary>
        /// Zero is the only code below 30 and nothing uses 1 to 29, so a default-initialised field
        /// reads as Undefined.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Christmas
        /// </summary>
        [Value("Long John's")]
        LongJohns = 30,
        [Value("Arie's")]
        Aries = 31,
        [Value("Paddy's")]
        Paddys = 32,
        [Value("Danika's")]       
        Danikas = 33,
        [Value("Koko's")]
        Kokos = 34,
        [Value("Evelyn's")]
        Evelyns = 35,
        
        /// <summary>
        /// Valentine 
        /// </summary>
        [Value("Lornetra board 1")]
        LornetraFirstBoard = 36,
        /// <summary>
        /// The six Lornetra boards run from 36 to 41 in order, so board N is 35 plus N.
        /// </summary>
        [Value("Lornetra board 2")]
        LornetraSecondBoard = 37,
        [Value("Lornetra board 3")]
        LornetraThirdBoard = 38,
        [Value("Lornetra board 4")]
        LornetraFourthBoard = 39,
        [Value("Lornetra board 5")]
        LornetraFifthBoard = 40,
        [Value("Lornetra board 6")]
        LornetraSixthsBoard = 41,
        
        /// <summary>
        /// Spring
        /// </summary>
        [Value("Cherry blossom")]
        CherryBlossom = 42,
        [Value("Sunshine Valley")]
        SunshineValley = 43,
        [Value("Royal Garden")]
        RoyalGarden = 44,
        [Value("Butterfly Kingdom")]
        ButterflyKingdom = 45,
        /// <summary>
        /// This Value string and the next use a curly apostrophe, unlike the straight one in the
        /// Christmas entries, so any text matched against them must carry the same character.
        /// </summary>
        [Value("Isabelle’s Empire")]
        IsabellesEmpire = 46,
        [Value("Tayanna’s Temple")]
        TayannasTemple = 47,

        /// <summary>
        /// Four Elements
        /// </summary>
        [Value("Earth Realm")]
        EarthRealm = 48,
        /// <summary>
        /// The Four Elements run has four boards, 48 to 51, rather than six.
        /// </summary>
        [Value("Air Realm")]
        AirRealm = 49,
        [Value("Fire Realm")]
        FireRealm = 50,
        [Value("Water Realm")]
        WaterRealm = 51,
        
        /// <summary>
        /// Octopus Treasure
        /// </summary>
        
        [Value("Octopus Treasure board 1")]
        OctopusTreasureFirst = 52,
        /// <summary>
        /// Octopus Treasure board N has code 51 plus N, so board 7 is 58.
        /// </summary>
        [Value("Octopus Treasure board 2")]
        OctopusTreasureSecond = 53,
        [Value("Octopus Treasure board 3")]
        OctopusTreasureThird = 54,
        [Value("Octopus Treasure board 4")]
        OctopusTreasureFourth = 55,
        [Value("Octopus Treasure board 5")]
        OctopusTreasureFifth = 56,
        [Value("Octopus Treasure board 6")]
        OctopusTreasureSixth = 57,
        [Value("Octopus Treasure board 7")]
        OctopusTreasureSeventh = 58,
        
        /// <summary>
        /// Set In Stone 
        /// </summary>
        [Value("Set in Stone board 1")]
        SetInStoneFirst = 59,
        /// <summary>
        /// Set in Stone board N has code 58 plus N; board 1 is 59 and board 6 is 64, the highest
        /// code.
        /// </summary>
        [Value("Set in Stone board 2")]
        SetInStoneSecond = 60,
        [Value("Set in Stone board 3")]
        SetInStoneThird = 61,
        [Value("Set in Stone board 4")]
        SetInStoneFourth = 62,
        [Value("Set in Stone board 5")]
        SetInStoneFifth = 63,
        [Value("Set in Stone board 6")]
        SetInStoneSixth = 64
    }
}
