/*
 * Maps Infinity Challenge location codes 17 to 21, plus Undefined at zero, to Value strings.
 */
using Evtero.Ext;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    /// <summary>
    /// Location type for Infinity Challenges.
    /// </summary>
    public enum InfinityChallengeLocationType
    {
        [Value("UNDEFINED")]
        Undefined = 0,
        [Value("SANTA")]
        Santa = 17,
        [Value("CAKE")]
        Cake = 18,
        /// <summary>
        /// From here the Value strings are mixed case rather than upper case as above.
        /// </summary>
        [Value("Cake2")]
        Cake2 = 19,
        [Value("Cake3")]
        Cake3 = 20,
        [Value("Cake4")]
        Cake4 = 21
    }
}
