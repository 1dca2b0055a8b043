/*
 * Expired is zero, so an unset state reads as Expired.
 */
namespace ZALVETIA.Common.UI.Model.FeatureMap.Enums {
	public enum MapFeatureState {
		Expired = 0,
		Active = 1,
		Inactive = 2,
		IsComing = 3
	}
}
