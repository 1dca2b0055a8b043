using System;
using System.Collections.Generic;

namespace Evtero.Components;

/// <summary>
/// Caches over a component list: the active components in list order and the visible ones in draw
/// order. The caches follow adds, removes and each component's Active, Visible and DrawOrder
/// changes; Refresh rebuilds one at once.
/// </summary>
public class GameComponentCollection<T> where T : GameComponent
{
  private readonly ComponentCollection<T> _components;
  private static readonly IComparer<T> DrawOrder = new GameComponentComparer<T>();
  private IComparer<T> _visibleComparer = DrawOrder;

  public Components<T> ActiveComponents;
  public Components<T> VisibleComponents;

  public GameComponentCollection(ComponentCollection<T> components)
  {
    _components = components;
    ActiveComponents.Collection = Array.Empty<T>();
    VisibleComponents.Collection = Array.Empty<T>();
    _components.ComponentAdded += OnComponentAdded;
    _components.ComponentRemoved += OnComponentRemoved;
    var all = _components.All;
    for (int i = 0; i < all.Count; i++)
      Subscribe(all[i]);
    RefreshActiveCache();
    RefreshVisibleCache();
  }

  public IReadOnlyList<T> All => _components.All;

  public void RefreshActiveCache()
  {
    var all = _components.All;
    Fill(ref ActiveComponents, all, c => c.Active);
  }

  public void RefreshVisibleCache()
  {
    var all = _components.All;
    Fill(ref VisibleComponents, all, c => c.Visible);
    Sort(ref VisibleComponents, _visibleComparer);
  }

  /// <summary>
  /// Sorts the visible cache with the comparer and keeps it for later rebuilds.
  /// </summary>
  public void SortVisibleComponents(IComparer<T> comparer)
  {
    _visibleComparer = comparer ?? DrawOrder;
    Sort(ref VisibleComponents, _visibleComparer);
  }

  private static void Fill(ref Components<T> cache, IReadOnlyList<T> all, Func<T, bool> predicate)
  {
    if (cache.Collection.Length < all.Count)
      cache.Collection = new T[Math.Max(all.Count, cache.Collection.Length * 2)];
    int count = 0;
    for (int i = 0; i < all.Count; i++)
    {
      if (predicate(all[i]))
        cache.Collection[count++] = all[i];
    }
    // Cleared so removed components are not kept alive by the cache.
    Array.Clear(cache.Collection, count, cache.Count > count ? cache.Count - count : 0);
    cache.Count = count;
  }

  /// <summary>
  /// A stable insertion sort: components with equal keys keep their list order.
  /// </summary>
  private static void Sort(ref Components<T> cache, IComparer<T> comparer)
  {
    var items = cache.Collection;
    for (int i = 1; i < cache.Count; i++)
    {
      T item = items[i];
      int j = i - 1;
      while (j >= 0 && comparer.Compare(items[j], item) > 0)
      {
        items[j + 1] = items[j];
        j--;
      }
      items[j + 1] = item;
    }
  }

  private void Subscribe(T component)
  {
    component.ActiveChanged += OnActiveChanged;
    component.VisibleChanged += OnVisibleChanged;
    component.DrawOrderChanged += OnVisibleChanged;
  }

  private void OnComponentAdded(T component)
  {
    Subscribe(component);
    RefreshActiveCache();
    RefreshVisibleCache();
  }

  private void OnComponentRemoved(T component, ComponentRemoveMode mode)
  {
    component.ActiveChanged -= OnActiveChanged;
    component.VisibleChanged -= OnVisibleChanged;
    component.DrawOrderChanged -= OnVisibleChanged;
    RefreshActiveCache();
    RefreshVisibleCache();
  }

  private void OnActiveChanged(GameComponent component) => RefreshActiveCache();

  private void OnVisibleChanged(GameComponent component) => RefreshVisibleCache();
}
