/*
 * Defines base types that tag each item with an integer type, store items in a fixed array indexed
 * by that type or in a growable list, and cache disposable resources keyed by a description
 * struct. AbstractItemArray.Set puts each item in the slot equal to its IntType, so IntType
 * doubles as the array index. The resource manager first looks up under a read lock. On a miss it
 * creates the resource through the marshaller, then takes the write lock to either cache the new
 * resource or dispose it and return the one another caller already cached.
 */
using System;

namespace Evtero.Utils
{
    public abstract class AbstractBarStrategy : AbstractItem
    {
        public abstract void Calculate(ref BarParameters parameters, ref BarResult result);
        
        protected AbstractBarStrategy(int intType)
            : base(intType)
        {
        }
    }

    public abstract class AbstractItem
    {
        public readonly int IntType;

        protected AbstractItem(int type)
        {
            IntType = type;
        }
    }

    public abstract class AbstractItemArray<T> where T : AbstractItem
    {
        private readonly T[] _collection;

        protected AbstractItemArray(int size)
        {
            _collection = new T[size];
        }

        protected void Set(T item)
        {
            // IntType is the slot index, so a second item with the same IntType replaces the
            // first. An IntType outside 0..size-1 throws IndexOutOfRangeException.
            _collection[item.IntType] = item;
        }

        public T this[int index] => _collection[index];
    }

    public abstract class AbstractItemList<T> where T : AbstractItem
    {
        private readonly System.Collections.Generic.List<T> _collection;

        protected AbstractItemList()
        {
            _collection = new System.Collections.Generic.List<T>(10);
        }

        public void Add(T item)
        {
            _collection.Add(item);
        }

        public System.Collections.Generic.IReadOnlyList<T> Items => _collection;
    }

    public abstract class AbstractResourceManager<TResource, TDescription> : Disposable where TResource : class, IDisposable where TDescription : struct
    {
        protected readonly System.Collections.Generic.Dictionary<TDescription, TResource> Resources;
        private readonly Threading.IMarshaller _marshaller;
        /// <summary>
        /// NoRecursion means a thread holding this lock may not enter it again before releasing it.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim _readWriteLock;

        protected abstract TResource CreateResource(ref TDescription description);

        protected AbstractResourceManager(Threading.IMarshaller marshaller, System.Collections.Generic.IEqualityComparer<TDescription> comparer)
        {
            _marshaller = marshaller;
            _readWriteLock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.NoRecursion);
            Resources = new System.Collections.Generic.Dictionary<TDescription, TResource>(comparer);
        }

        public TResource GetResource(in TDescription description)
        {
            _readWriteLock.EnterReadLock();
            Resources.TryGetValue(description, out var resource);
            _readWriteLock.ExitReadLock();

            // A null from the dictionary counts as a miss. Creation runs outside the read lock, so
            // two threads that miss at the same time can both create a resource for one key.
            return resource ?? CreateAndCacheResource(description);
        }

        private TResource CreateAndCacheResource(TDescription description)
        {
#pragma warning disable CS8653
            TResource resource = default;
#pragma warning restore CS8653
            // The delegate assigns the captured resource variable, and the value returned at the
            // end is whatever it holds when Marshal returns.
            _marshaller.Marshal(() =>
            {
                resource = CreateResource(ref description);
                // If CreateResource returns null, nothing is cached and null goes back to the
                // caller.
                if (resource == null)
                    return;
                _readWriteLock.EnterWriteLock();
                // The key is checked again under the write lock because another caller may have
                // cached it since the read. The losing copy is disposed, so each key keeps one
                // instance.
                if (!Resources.TryGetValue(description, out var cachedResource))
                {
                    Resources.Add(description, resource);
                }
                else
                {
                    resource.Dispose();
                    resource = cachedResource;
                }
                _readWriteLock.ExitWriteLock();
            });
            return resource;
        }

        protected override void Dispose(bool disposing)
        {
            // When disposing is false, neither the cached resources nor the lock are released.
            if (!disposing)
                return;

            foreach (var res in Resources.Values)
                res.Dispose();
            _readWriteLock.Dispose();
        }
    }
}
