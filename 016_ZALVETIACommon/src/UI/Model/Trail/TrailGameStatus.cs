using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.Trail {
	/// <summary>
	/// Active is zero, so an unset game status reads as Active.
	/// </summary>
	public enum TrailGameStatus {
		/// <summary>
		/// Challenge can be played
		/// </summary>
		[Value("ACTIVE")] Active = 0,
		/// <summary>
		/// Challenge can't be played
		/// </summary>
		[Value("INACTIVE")] Inactive = 1
	}
}
