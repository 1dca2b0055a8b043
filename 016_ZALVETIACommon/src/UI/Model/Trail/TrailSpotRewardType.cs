using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.Trail {
	/// <summary>
	/// Type of the award available on non-special spot
	/// </summary>
	public enum TrailSpotRewardType {
		/// <summary>
		/// Red is zero, so an unset spot reward reads as Red.
		/// </summary>
		[Value("RED")] Red = 0,
		[Value("WHITE")] White = 1,
		[Value("GOLD")] Gold = 2,
	}
}
