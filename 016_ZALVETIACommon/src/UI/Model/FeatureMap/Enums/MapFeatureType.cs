using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.FeatureMap.Enums {
	/// <summary>
	/// Defines different types of Map Features
	/// </summary>
	public enum MapFeatureType {
		[Value("UNKNOWN")] Unknown = 0,
		[Value("BLAST")] Blast = 1,
		/// <summary>
		/// The member Infinity has the text form "BOARD", so text and member names differ here.
		/// </summary>
		[Value("BOARD")] Infinity = 2,
		[Value("TRAIL")] Trail = 3,
	}
}
