/*
 * Tells whether an icon id is a random wild, and gives its replacement icon id.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot142.RandomWild
{
	public interface IIconReplaceRule
	{
		bool IsRandomWildIcon(int iconId);

		int GetReplacedWildIcon(int iconId);
	}
}
