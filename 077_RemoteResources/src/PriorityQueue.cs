using System;
using System.Collections;
using System.Collections.Generic;

namespace RemoteResources
{
    /// <summary>
    /// Dequeues the greatest item by the comparison first; equal items leave in the order they
    /// came. Enumerates in dequeue order.
    /// </summary>
    public class PriorityQueue<T> : IEnumerable<T> where T : class
    {
        private readonly List<T> _items = new List<T>();
        private readonly Comparison<T> _comparison;

        public PriorityQueue(Comparison<T> comparison)
        {
            _comparison = comparison;
        }

        public int Count => _items.Count;

        public void Enqueue(T item)
        {
            var index = _items.FindIndex(i => _comparison(i, item) < 0);
            _items.Insert(index < 0 ? _items.Count : index, item);
        }

        public bool TryDequeue(out T item)
        {
            item = _items.Count > 0 ? _items[0] : null;
            if (item != null)
            {
                _items.RemoveAt(0);
            }

            return item != null;
        }

        /// <summary>
        /// Removes and returns the first item that matches, or null.
        /// </summary>
        public T Remove(Func<T, bool> match)
        {
            var index = _items.FindIndex(i => match(i));
            if (index < 0)
            {
                return null;
            }

            var item = _items[index];
            _items.RemoveAt(index);
            return item;
        }

        public bool Remove(T item)
        {
            return _items.Remove(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
