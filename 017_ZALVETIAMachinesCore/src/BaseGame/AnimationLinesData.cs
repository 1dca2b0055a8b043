/*
 * Defines a holder for three lists and an ordered collection of such holders. Each
 * AnimationLinesDataItem creates its lists empty in its constructor and hands them out by
 * reference, so callers fill the lists in place. AnimationLinesData wraps a private List and
 * forwards indexing, adding, inserting, removal, clearing and enumeration to it, keeping insertion
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Machines.Core.Lines;

namespace ZALVETIA.Machines.Core.BaseGame
{
    public class AnimationLinesDataItem
    {
        /// <summary>
        /// The fields are readonly, so the lists themselves are never replaced, but their contents
        /// can change.
        /// </summary>
        private readonly List<ColoringLine> linesBatch;
        private readonly List<IconIndex> iconsBatch;
        private readonly List<int> wilds;
        public List<ColoringLine> LinesBatch => linesBatch;
        public List<IconIndex> IconsBatch => iconsBatch;
        public List<int> Wilds => wilds;

        public AnimationLinesDataItem()
        {
            linesBatch = new List<ColoringLine>();
            iconsBatch = new List<IconIndex>();
            wilds = new List<int>();
        }
    }

    public class AnimationLinesData : IEnumerable<AnimationLinesDataItem>
    {
        private readonly List<AnimationLinesDataItem> _items;

        public int Count => _items.Count;

        public AnimationLinesData()
        {
            _items = new List<AnimationLinesDataItem>();
        }

        /// <summary>
        /// An index outside 0 to Count - 1 throws ArgumentOutOfRangeException, as List does.
        /// </summary>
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

        /// <summary>
        /// Returns -1 when absent; matches by reference, because AnimationLinesDataItem does not
        /// override Equals.
        /// </summary>
        public int IndexOf(AnimationLinesDataItem item)
        {
            return _items.IndexOf(item);
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// Changing the collection while enumerating makes the enumerator throw
        /// InvalidOperationException.
        /// </summary>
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
