/*
 * Keeps values in insertion order while allowing lookup by key. A dictionary maps each key to its
 * node in a LinkedList, giving lookup and removal by key without scanning the list, while the list
 * preserves the order for walking forward from First. Every member locks the same private object,
 * so the dictionary and the list are always changed together. Each key maps to exactly one node.
 */
using System.Collections.Generic;

namespace Nucleus.Types
{
    public class HashedLinkedList<TKey, TValue>
    {
        private readonly Dictionary<TKey, LinkedListNode<TValue>> _hash;
        private readonly LinkedList<TValue> _linkedList;
        private readonly object _sync;

        public HashedLinkedList()
        {
            _linkedList = new LinkedList<TValue>();
            _hash = new Dictionary<TKey, LinkedListNode<TValue>>();
            _sync = new object();
        }

        /// <summary>
        /// Returns the oldest remaining entry, or null when the list is empty.
        /// </summary>
        public LinkedListNode<TValue> First
        {
            get
            {
                lock (_sync)
                {
                    return _linkedList.First;
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (_sync)
            {
                var node = new LinkedListNode<TValue>(value);
                // The dictionary insert runs before AddLast, so a duplicate key throws
                // ArgumentException and leaves the list unchanged.
                _hash.Add(key, node);
                _linkedList.AddLast(node);
            }
        }

        /// <summary>
        /// Hands back the list node itself rather than a copy of the value, so the caller can reach
        /// Value and the neighbouring nodes.
        /// </summary>
        public bool TryGetValue(TKey key, out LinkedListNode<TValue> value)
        {
            lock (_sync)
            {
                return _hash.TryGetValue(key, out value);
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (_sync)
            {
                return _hash.ContainsKey(key);
            }
        }

        public bool Remove(TKey key)
        {
            lock (_sync)
            {
                if (_hash.TryGetValue(key, out var node))
                {
                    _hash.Remove(key);
                    // Removing by node reference avoids searching the list, because the dictionary
                    // already holds the node.
                    _linkedList.Remove(node);
                    return true;
                }

                return false;
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                _hash.Clear();
                _linkedList.Clear();
            }
        }
    }
}
