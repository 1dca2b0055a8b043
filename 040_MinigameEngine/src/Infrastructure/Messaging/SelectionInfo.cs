using System.Collections.Generic;
using System.Linq;

namespace MinigameEngine.Infrastructure.Messaging
{
	/// <summary>
	/// What a buttons component offers and what has been picked, by index and by element id.
	/// </summary>
	public class SelectionInfo
	{
		public SelectionInfo(List<int> indexes, List<string> ids)
		{
			AllIndex = indexes;
			AllId = ids;
			AllSelectedIndex = new List<int>();
			AllSelectedId = new List<string>();
			NotSelectedIndex = new List<int>(indexes);
			NotSelectedId = new List<string>(ids);
			CurrentSelectedIndex = -1;
		}

		public List<int> AllIndex { get; private set; }

		public List<string> AllId { get; private set; }

		public List<int> AllSelectedIndex { get; private set; }

		public List<string> AllSelectedId { get; private set; }

		public List<int> NotSelectedIndex { get; private set; }

		public List<string> NotSelectedId { get; private set; }

		/// <summary>
		/// The last pick; -1 and null before any.
		/// </summary>
		public int CurrentSelectedIndex { get; private set; }

		public string CurrentSelectedId { get; private set; }

		public void Select(int index, string id)
		{
			CurrentSelectedIndex = index;
			CurrentSelectedId = id;
			if (!AllSelectedIndex.Contains(index))
				AllSelectedIndex.Add(index);
			if (!AllSelectedId.Contains(id))
				AllSelectedId.Add(id);
			NotSelectedIndex.Remove(index);
			NotSelectedId.Remove(id);
		}

		/// <summary>
		/// Takes the ids of the elements as they are now, keeping the picks.
		/// </summary>
		public void UpdateAll(List<string> ids)
		{
			AllId = ids;
			NotSelectedId = ids.Where(id => !AllSelectedId.Contains(id)).ToList();
		}

		/// <summary>
		/// With restore set, forgets every pick.
		/// </summary>
		public void RestoreDefaults(bool restore)
		{
			if (!restore)
				return;
			AllSelectedIndex.Clear();
			AllSelectedId.Clear();
			NotSelectedIndex = new List<int>(AllIndex);
			NotSelectedId = new List<string>(AllId);
			CurrentSelectedIndex = -1;
			CurrentSelectedId = null;
		}
	}
}
