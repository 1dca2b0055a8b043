using System;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Infrastructure.Enums;

namespace MinigameEngine.Infrastructure.Messaging
{
	/// <summary>
	/// A selection in a round: the element picked (or all picked when restoring) and the value
	/// that goes to the server for it.
	/// </summary>
	public class SelectionEventArgs : EventArgs
	{
		public SelectionEventArgs(int index, int valueToServer = -1)
		{
			Index = index;
			ValueToServer = valueToServer;
			AllSelectedIndex = new[] { index };
			RestoredIndex = Enumerable.Empty<int>();
		}

		public SelectionEventArgs(IEnumerable<int> selectedIndexes, int valueToServer = -1)
		{
			AllSelectedIndex = selectedIndexes.ToList();
			Index = AllSelectedIndex.LastOrDefault();
			ValueToServer = valueToServer;
			RestoredIndex = Enumerable.Empty<int>();
		}

		/// <summary>
		/// The element picked; the last one for a restored selection.
		/// </summary>
		public int Index { get; private set; }

		/// <summary>
		/// What the server is sent: the index, or the touch count; -1 when nothing is to be sent.
		/// </summary>
		public int ValueToServer { get; set; }

		public SendType SendType { get; set; }

		public IEnumerable<int> AllSelectedIndex { get; private set; }

		/// <summary>
		/// Elements to make touchable again.
		/// </summary>
		public IEnumerable<int> RestoredIndex { get; set; }

		/// <summary>
		/// Clears the selection made so far and makes the components touchable again.
		/// </summary>
		public bool RestoreDefaults { get; set; }

		/// <summary>The picked element's id, where the older engine's buttons give it (MiniGame25).</summary>
		public string Id { get; protected set; }
	}
}
