/*
 * Keeps the active systems of a ComponentCollection in an array sorted by UpdateOrder and rebuilds
 * it lazily. It subscribes to the collection's add and remove events and to each added system's
 * ActiveChanged and UpdateOrderChanged. Every one of these handlers only sets a dirty flag. The
 * next read of ActiveSystems rebuilds and sorts the array, so several changes between reads cost
 * one rebuild.
 */
using System;
using System.Collections.Generic;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Entities
{
  class SystemComparer : IComparer<AbstractSystem>
  {
    /// <summary>
    /// Orders systems by ascending UpdateOrder without overflow for values far apart in sign.
    /// </summary>
    public int Compare(AbstractSystem x, AbstractSystem y) { return x.UpdateOrder.CompareTo(y.UpdateOrder); }
  }

  public class SystemsCollection
  {
    private readonly ComponentCollection<AbstractSystem> _collection;
    private readonly SystemComparer _comparer = StaticSingleton<SystemComparer>.Instance;
    private AbstractSystem[] _sorted;
    private int _count;
    private bool _collectionChanged;

    public SystemsCollection(ComponentCollection<AbstractSystem> collection)
    {
      _sorted = EmptyArray<AbstractSystem>.Instance;
      _collection = collection;
              _collection.ComponentAdded += CollectionComponentAdded;
              _collection.ComponentRemoved += CollectionComponentRemoved;
      // Starts dirty so that the first read of ActiveSystems builds the array.
      _collectionChanged = true;
    }

    void CollectionComponentRemoved(AbstractSystem system, ComponentRemoveMode mode)
    {
      system.ActiveChanged -= OnComponentStateChanged;
      system.UpdateOrderChanged -= OnComponentStateChanged;
      _collectionChanged = true;
    }

    void CollectionComponentAdded(AbstractSystem system)
    {
      system.ActiveChanged += this.OnComponentStateChanged;
      system.UpdateOrderChanged += OnComponentStateChanged;
      _collectionChanged = true;
    }

    private void OnComponentStateChanged(AbstractSystem component)
    {
      _collectionChanged = true;
    }

    public Components<AbstractSystem> ActiveSystems
    {
      get
      {
        if (_collectionChanged)
        {//_collectionChanged
          _collectionChanged = false;
          int activeCount = 0;
          var all = _collection.All;
          if (all.Count > 0)
          {
            if (_sorted.Length < all.Count)
            {
              // Grows to twice the current system count to leave room, and is never shrunk.
              _sorted = new AbstractSystem[all.Count * 2];
            }
            for (int i = 0; i < all.Count; i++)
            {
              var system = all[i];
              if (system.Active)
              {
                _sorted[activeCount++] = system;
              }
            }

            if (activeCount > 1)
            {
              // Array.Sort is not stable, so systems with equal UpdateOrder may run in any
              // relative order.
              Array.Sort(_sorted, 0, activeCount, _comparer);
            }
          }
          // Slots past the new count are nulled so that the array does not keep dropped or
          // inactive systems alive. Example: with 5 active before and 3 now, slots 4 and 3 are
          // cleared.
          while (_count > activeCount)
          {
            //clear old references
            _sorted[--_count] = null;
          }
          _count = activeCount;
        }//_collectionChanged

        // The caller gets the shared array itself and must read only the first Count entries; a
        // later rebuild can overwrite or replace it.
        return new Components<AbstractSystem>()
        {
          Collection = _sorted,
          Count = _count,
        };
      }
    }
  }
}
