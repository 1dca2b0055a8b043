using System.Collections.Generic;
using System.Linq;

namespace MinigameEngine.Infrastructure.Messaging
{
	/// <summary>
	/// What a buttons component offers and what has been picked, by index and by element id.
	/// </summary>
	public class SelectionInfo
	{
		public SelectionInfo(IEnumerable<int> indexes, List<string> ids)
		{
			AllIndex = indexes.ToList();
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

		/// <summary>
		/// Set on picks read from a restored game's saved state, for the round's buttons to take (RestoreSelect).
		/// </summary>
		public bool IsRestored { get; set; }

		/// <summary>
		/// Takes a restored round's picks as picks of this one, the last one current.
		/// </summary>
		public void RestoreSelect(SelectionInfo restored)
		{
			for (int i = 0; i < restored.AllSelectedIndex.Count; i++)
				Select(restored.AllSelectedIndex[i], restored.AllSelectedId[i]);
		}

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
