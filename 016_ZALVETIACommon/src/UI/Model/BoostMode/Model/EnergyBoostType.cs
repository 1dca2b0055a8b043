/*
 * Ranks energy boosts from None at zero up to Super at four.
 */
namespace ZALVETIA.Common.UI.Model.BoostMode.Model {
	public enum EnergyBoostType {
		None = 0,
		Minor = 1,
		Major = 2,
		Grand = 3,
		Super = 4
	}
}
