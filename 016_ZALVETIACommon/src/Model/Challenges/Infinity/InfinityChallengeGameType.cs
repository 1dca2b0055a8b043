using Evtero.Ext;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    /// <summary>
    /// Zero (Undefined) is what a type the server names and no member matches falls back to.
    /// </summary>
    public enum InfinityChallengeGameType
    {
        Undefined = 0,

        /// <summary>
        /// A challenge chase's summary.
        /// </summary>
        [Value("chase")]
        Chase = 5,

        /// <summary>
        /// Christmas
        /// </summary>
        [Value("cake_infinity")]
        CakeInfinity = 6,
        
        /// <summary>
        /// Valentine
        /// </summary>
        [Value("lornetra_game")]
        LornetraGame = 7,
        
        /// <summary>
        /// Spring.
        /// </summary>
        [Value("spring_festival")]
        SpringInfinity = 8,
        
        /// <summary>
        /// Four Elements
        /// </summary>        
        [Value("four_elements_infinity")]
        FourElementsInfinity = 9,
       
        /// <summary>
        /// Octopus Treasure
        /// </summary>
        [Value("octopus_treasure_game")]
        OctopusTreasure = 10,
        
        /// <summary>
        /// Set In Stone
        /// </summary>
        [Value("set_in_stone")]
        SetInStone = 11,
    }
}
