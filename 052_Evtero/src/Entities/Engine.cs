/*
 * Keeps every registered entity and a cache of entity sets keyed by component mask, and runs the
 * active systems on each update. Component names get small increasing indexes on first request,
 * and a filter is a bit mask built from those indexes. A filter's set is built the first time
 * GetEntities asks for it. From then on it is kept current as entities register, unregister or
 * raise FilterChange. Update calls the systems from SortedSystemCollection in sorted order.
 */
using System.Collections.Generic;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Entities
{
  public class Engine : GameComponent
  {
    /// <summary>
    /// An entity belongs to a cached set when its mask contains every bit of the filter's mask.
    /// </summary>
    private readonly Dictionary<Filter, SetArray<Entity>> _entitiesMap;
    private readonly SetArray<Entity> _allEntities;

    private readonly Dictionary<string, int> _componentIndexes;
    /// <summary>
    /// Next index to hand out; this class only ever increments it, so an index is never given to
    /// two names.
    /// </summary>
    private int _lastComponentIndex;
    public readonly SystemsCollection SortedSystemCollection;
    public readonly ComponentCollection<AbstractSystem> SystemCollection;
    public readonly int ComponentsCount;

    public Engine(Game game, int componentsCount = 10)
      : base(game)
    {
      ComponentsCount = componentsCount;
      _entitiesMap = new Dictionary<Filter, SetArray<Entity>>(StaticSingleton<FilterComparer>.Instance);
      _allEntities = new SetArray<Entity>();
      _componentIndexes = new Dictionary<string, int>();
      SystemCollection = new ComponentCollection<AbstractSystem>(0);
      SortedSystemCollection = new SystemsCollection(SystemCollection);
      _lastComponentIndex = 0;
    }

    /// <summary>
    /// An unknown name takes the next free index, so a name keeps one index for this engine.
    /// Example: "A" gets 0, then "B" gets 1, and "A" again returns 0.
    /// </summary>
    public Index GetComponentIndex(string componentName)
    {
      int index;
      if (!_componentIndexes.TryGetValue(componentName, out index))
      {
        _componentIndexes[componentName] = _lastComponentIndex;
        index = _lastComponentIndex;
        _lastComponentIndex++;
      }
      return new Index(index, componentName);
    }

    public Filter GetFilterByName(params string[] names)
    {
      // With no names the mask stays 0, and a zero filter matches every entity because (m & 0) ==
      // 0 always holds.
      ulong mask = 0;
      for (int i = 0, n = names.Length; i < n; i++)
      {
        var componentIndex = this.GetComponentIndex(names[i]);
        // Each index sets one bit of a 64-bit mask, so indexes 0 through 63 give distinct bits.
        mask |= 1ul << componentIndex.ComponentIndex;
      }
      return new Filter(mask);
    }

    public Filter GetFilterByIndex(params Index[] indexes)
    {
      ulong mask = 0;
      for (int i = 0, n = indexes.Length; i < n; i++)
      {
        mask |= 1ul << indexes[i].ComponentIndex;
      }
      return new Filter(mask);
    }

    public IArrayHolder<Entity> GetAllEntities()
    {
      return _allEntities;
    }

    public IArrayHolder<Entity> GetEntities(Filter filter)
    {
      SetArray<Entity> matchingEntities;
      // TryGetValue leaves null for a filter that is not cached yet. The set is then built once by
      // scanning all entities and reused after that. Example: filter 0b011 matches an entity mask
      // of 0b111 but not one of 0b101.
      _entitiesMap.TryGetValue(filter, out matchingEntities);
      if (matchingEntities == null)
      {
        matchingEntities = new SetArray<Entity>();
        _entitiesMap[filter] = matchingEntities;
        var entities = _allEntities.Array;
        for (int i = 0, n = entities.Length; i < n; i++)
        {
          var e = entities[i];
          if ((e.Filter.Mask & filter.Mask) == filter.Mask)
            matchingEntities.Add(e);
        }
      }
      return matchingEntities;
    }

    public void RegisterEntity(Entity entity)
    {
      _allEntities.Add(entity);
      // Only filters already cached are updated here; a filter requested later is built from
      // _allEntities.
      foreach (var pair in _entitiesMap)
      {
        if ((pair.Key.Mask & entity.Filter.Mask) == pair.Key.Mask)
          _entitiesMap[pair.Key].Add(entity);
      }
      // Subscribing means later component changes on this entity update the cached sets.
      entity.FilterChange += OnFilterChange;
    }

    public void UnregisterEntity(Entity entity)
    {
      _allEntities.Remove(entity);
      foreach (var pair in _entitiesMap)
      {
        if ((pair.Key.Mask & entity.Filter.Mask) == pair.Key.Mask)
          _entitiesMap[pair.Key].Remove(entity);
      }
      entity.FilterChange -= OnFilterChange;
    }

    protected void OnFilterChange(Entity entity)
    {
      // Bits set only in the new mask were added and bits set only in the old one removed; a
      // mask that swaps components at once runs both.
      if ((entity.Filter.Mask & ~entity.OldFilter.Mask) != 0)
        this.OnComponentAdded(entity);
      if ((entity.OldFilter.Mask & ~entity.Filter.Mask) != 0)
        this.OnComponentRemoved(entity);
    }

    protected void OnComponentAdded(Entity entity)
    {
      // xor holds the bits that changed. A set gains the entity only if the new mask meets the
      // filter and the filter uses a changed bit, so sets it already belonged to are skipped.
      // Example: old mask 0b001 and new mask 0b011; filter 0b010 gains it, while filter 0b001 is
      // left alone.
      var xor = entity.Filter.Mask ^ entity.OldFilter.Mask;
      foreach (var pair in _entitiesMap)
      {
        if ((pair.Key.Mask & entity.Filter.Mask) == pair.Key.Mask && (pair.Key.Mask & xor) != 0)
          _entitiesMap[pair.Key].Add(entity);
      }
    }

    protected void OnComponentRemoved(Entity entity)
    {
      // Mirror of OnComponentAdded that tests the old mask. Only sets the entity was in that also
      // use a changed bit lose it.
      var xor = entity.Filter.Mask ^ entity.OldFilter.Mask;
      foreach (var pair in _entitiesMap)
      {
        if ((pair.Key.Mask & entity.OldFilter.Mask) == pair.Key.Mask && (pair.Key.Mask & xor) != 0)
          _entitiesMap[pair.Key].Remove(entity);
      }
    }

    public override void Update(GameTime time)
    {
      // ActiveSystems sorts again only after a change, so most frames just read the cached array.
      var systems = this.SortedSystemCollection.ActiveSystems;
      var collection = systems.Collection;
      // Count bounds the loop because the shared array can be longer than the number of active
      // systems.
      for (int i = 0; i < systems.Count; i++)
      {
        collection[i].Update(time);
      }
    }
  }
}
