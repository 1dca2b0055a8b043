using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.Trail {
	/// <summary>
	/// Indicates type of board
	/// </summary>
	public enum TrailBoardType {
		[Value("Undefined")] Undefined = 0,
		/// <summary>
		/// The text form is "Board N" and does not name the direction, so parse by the text and not
		/// by the member name.
		/// </summary>
		[Value("Board 1")] West = 1,
		[Value("Board 2")] South = 2,
		[Value("Board 3")] East = 3,
		[Value("Board 4")] North = 4,
	}
}
