/*
 * Keeps a set of distinct items and exposes them as an array that is rebuilt lazily. Add and
 * Remove mark it dirty only when the set really changed, Clear always does, and the next Array
 * read copies the set into a fresh array. Between changes every read returns the same cached
 * array, in the set's enumeration order.
 */
using System.Collections.Generic;

namespace Evtero.Utils
{
    public class SetArray<T> : IArrayHolder<T>
    {
        private readonly HashSet<T> _hash = new HashSet<T>();
        private T[] _entities = new T[0];
        private bool _dirty;

        public T[] Array
        {
            get
            {
                if (_dirty)
                {
                    _entities = new T[_hash.Count];
                    _hash.CopyTo(_entities);
                    _dirty = false;
                }
                return _entities;
            }
        }

        public bool Add(T entity)
        {
            var result = _hash.Add(entity);
            _dirty |= result;
            return result;
        }

        public bool Remove(T entity)
        {
            var result = _hash.Remove(entity);
            _dirty |= result;
            return result;
        }

        public void Clear()
        {
            _hash.Clear();
            _dirty = true;
        }
    }
}
