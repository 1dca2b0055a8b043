using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.Trail {
	public enum TrailBoardStatus {
		/// <summary>
		/// Closed is zero, so an unset board reads as Closed.
		/// </summary>
		[Value("CLOSED")] Closed = 0,
		/// <summary>
		/// Board can be opened
		/// </summary>
		[Value("OPENED")] Opened = 1,
		/// <summary>
		/// Board is completed
		/// </summary>
		[Value("COMPLETED")] Completed = 2
	}
}
