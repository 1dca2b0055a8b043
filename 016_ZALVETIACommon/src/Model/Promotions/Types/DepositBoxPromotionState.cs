/*
 * Names the deposit box promotion states; None has the Value string "empty" and is zero.
 */
using Evtero.Ext;

namespace ZALVETIA.Common.Model.Promotions.Types {
	public enum DepositBoxPromotionState {
		[Value("empty")] None = 0,
		[Value("doubleSeed")] DoubleSeed = 1,
		[Value("moreCoins")] MoreCoins = 2,
		[Value("vaultSale")] VaultSale = 3,
	}
}
