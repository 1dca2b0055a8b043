/*
 * Feature map ids start at 1, so a zero value matches no member.
 */
namespace ZALVETIA.Common.UI.Model.FeatureMap.Enums {
	
	public enum MapFeatureId {
		SantasMission = 1,
		GoblinBrigade = 2,
		SantasComeback = 3,
		XmasGiftrail = 4
	}
}
