using System.Collections;
using System.Collections.Generic;
using ReelsEngine.Lines;

namespace ReelsEngine.BaseGame
{
	/// <summary>
	/// One step of a win presentation: the lines drawn, the icons animated and the reels holding
	/// wilds, shown together.
	/// </summary>
	public class AnimationLinesDataItem
	{
		public List<ColoringLine> LinesBatch { get; } = new List<ColoringLine>();

		public List<IconIndex> IconsBatch { get; } = new List<IconIndex>();

		public List<int> Wilds { get; } = new List<int>();
	}

	/// <summary>
	/// The steps of a win presentation in play order.
	/// </summary>
	public class AnimationLinesData : IEnumerable<AnimationLinesDataItem>
	{
		private readonly List<AnimationLinesDataItem> _items = new List<AnimationLinesDataItem>();

		public int Count => _items.Count;

		public AnimationLinesDataItem this[int index]
		{
			get { return _items[index]; }
			set { _items[index] = value; }
		}

		public void Add(AnimationLinesDataItem item)
		{
			_items.Add(item);
		}

		public void Insert(int index, AnimationLinesDataItem item)
		{
			_items.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			_items.RemoveAt(index);
		}

		public void Clear()
		{
			_items.Clear();
		}

		public IEnumerator<AnimationLinesDataItem> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
