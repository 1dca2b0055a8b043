/*
 * Copies entity-cache entries between reel and line slots. Map records that a destination slot
 * should receive the cache entry of a source slot. Each update handles every entity flagged
 * Cached. It reads the source slot from that component and removes the flag. Then it copies the
 * cache entry at the source slot to every mapped destination and drops the mapping, so each
 * mapping applies once.
 */
using System;
using Evtero;
using Evtero.Entities;
using ReelsEngine.EntityTools;
using System.Collections.Generic;

namespace ReelsEngine.Systems
{
	public class EntityCacheMappingSystem: AbstractSystem
	{
		/// <summary>
		/// Keys are source (reel, line) pairs and values are destination pairs. Tuple compares by
		/// value, so equal pairs find the same key and set entry.
		/// </summary>
		private readonly IDictionary<Tuple<int, int>, ISet<Tuple<int, int>>> _references;
		private readonly IEntityCache _entityCache;
		private readonly EntityComponentCollection _components;
		private readonly Evtero.Utils.IArrayHolder<Entity> _cachedHolder;

		public EntityCacheMappingSystem(Engine engine, IEntityCache entityCache, EntityComponentCollection components) : base(engine)
		{
			_references = new Dictionary<Tuple<int, int>, ISet<Tuple<int, int>>>();
			_entityCache = entityCache;
			_components = components;

			var cachedFilter = engine.GetFilterByIndex(_components.Cached);
			_cachedHolder = engine.GetEntities(cachedFilter);
		}
		public void Map( int reelIndex, int lineIndex, int referencingReelIndex, int referencingLineIndex )
		{
			var source = new Tuple<int, int>(reelIndex, lineIndex);
			var destination = new Tuple<int, int>(referencingReelIndex, referencingLineIndex);

			ISet<Tuple<int, int>> references;
			if (!_references.TryGetValue(source, out references))
			{
				references = new HashSet<Tuple<int, int>>();
				_references[source] = references;
			}

			// Mapping the same destination twice leaves a single entry, because the set ignores
			// duplicates.
			references.Add(destination);
		}

		/// <summary>
		/// Drops every pending mapping, so cached entities processed afterwards copy nothing.
		/// </summary>
		public void ClearReferences()
		{
			_references.Clear();
		}

		public override void Update(GameTime time)
		{
			var cachedEntities = _cachedHolder.Array;

			foreach (var cachedEntity in cachedEntities)
			{
				var cachedL0L2 = cachedEntity.Get(_components.Cached);
				// Removing the flag keeps the entity from being handled again on the next update.
				cachedEntity.Remove(_components.Cached);

				ISet<Tuple<int, int>> references;

				// A source with no mapping leaves references null and is skipped.
				_references.TryGetValue( cachedL0L2, out references);

				if ( references != null)
				{
					foreach ( var reference in references)
					{
						_entityCache[ reference.Item1, reference.Item2 ] = _entityCache[ cachedL0L2.Item1, cachedL0L2.Item2 ];
					}

					_references.Remove(cachedL0L2);
				}
			}
		}
	}
}
