using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.MonsterMiniGame
{
	/// <summary>
	/// All the special monsters for Monster MiniGame NG.
	/// </summary>
	public enum MonsterNameType
	{
		[Value("Undefined")] Undefined = 0,
        [Value("Slithenia")] Character1 = 1,
        [Value("Aerie")] Character2 = 2,
        [Value("Inferion")] Character3 = 3,
        [Value("Aquando")] Character4 = 4,
        /// <summary>
        /// Character5 and Character6 have no Value attribute, unlike the other characters.
        /// </summary>
        Character5 = 5,
        Character6 = 6
    }
}
