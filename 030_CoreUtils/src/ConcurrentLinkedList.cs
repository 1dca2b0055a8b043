/*
 * A singly linked list that appends by swapping the tail with interlocked operations; enumeration
 * walks from the head along Next links.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Core.Utils {
    [StructLayout(LayoutKind.Auto)] public class ConcurrentLinkedList<T> : IEnumerable<T> {
        public class Node {
            public Node Next;
            public T Value;
            public Node(T value) {
                Value = value;
            }
        }
        private Node _head;
        private Node _tail;

        public void Add(T data) {
            var node = new Node(data);
            // A null tail means an empty list, so the new node also becomes the head; otherwise
            // the old tail is swapped out and linked to it.
            if (Interlocked.CompareExchange(ref _tail, node, null) == null)
                _head = node;
            else
                Interlocked.Exchange(ref _tail, node).Next = node;
        }

        public void Clear() {
            // Clear repeats its volatile writes until it reads both ends as null.
            while (_head != null || _tail != null) {
                Volatile.Write(ref _head, null);
                Volatile.Write(ref _tail, null);
            }
        }

        public IEnumerator<T> GetEnumerator() {
            for (var current = _head; current != null; current = current.Next) yield return current.Value;
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
