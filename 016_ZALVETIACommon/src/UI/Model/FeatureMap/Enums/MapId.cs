/*
 * The only map id is Xmas at 1; zero matches no member.
 */
namespace ZALVETIA.Common.UI.Model.FeatureMap.Enums {
	
	public enum MapId {
		Xmas = 1
	}
}
