/*
 * Holds two public static string keys, and each key's text equals its field name.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.BonusGame
{
	public class Slot455Constants
	{
		public static string PlayBonusGame = "PlayBonusGame";

		public static string RestoreBonusGame = "RestoreBonusGame";
	}
}
