using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.TreasureHunt {
	public enum BoardStatus {
		/// <summary>
		/// This enum has the same text forms and numbers as TrailBoardStatus.
		/// </summary>
		[Value("CLOSED")] Closed = 0,
		
		/// <summary>
		/// Board can be opened.
		/// </summary>
		[Value("OPENED")] Opened = 1,
		
		/// <summary>
		/// Board is completed.
		/// </summary>
		[Value("COMPLETED")] Completed = 2
	}
}
