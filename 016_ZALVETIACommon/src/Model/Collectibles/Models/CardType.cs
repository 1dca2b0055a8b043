/*
 * Tells a collectible card apart from a coins entry; Card is zero.
 */
namespace ZALVETIA.Common.Model.Collectibles.Models
{
	public enum CardType
	{
		Card = 0,
		Coins = 1,
	}
}
