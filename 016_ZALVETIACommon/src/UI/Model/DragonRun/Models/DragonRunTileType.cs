/*
 * Dragon Run tile kinds, numbered implicitly 0 to 5 with OH_NO as zero.
 */
namespace ZALVETIA.Common.UI.Model.DragonRun.Models
{
	public enum DragonRunTileType
	{
		OH_NO,
		SHIELD,
		COIN,
		COLLECTIBLE,
		MILESTONE_SACK,
		ROUND_SACK
	}
}
