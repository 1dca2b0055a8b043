/*
 * Creates one extra reel entity for each registered random-wild cell, using the configured
 * random-wild icon id, and keeps these entities keyed by icon index. Lookups match on reel and
 * line only. After Subscribe, each SlotsAccelerated event from the reel engine runs Clear, which
 * unregisters every held entity and empties the map. Unsubscribe detaches that handler.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.Slot.Slot170;
using ReelsEngine.BaseGame;
using ReelsEngine.EntityTools;
using Evtero;
using Evtero.Entities;

namespace ZALVETIA.Machines.Slot.Slot.Slot236
{
    public class Slot236RandomWildController
    {
        private readonly IReelEngine _reelEngine;
        private readonly int _randomWildIconId;

        public IDictionary<IconIndex, Entity> RandomWilds { get; } = new Dictionary<IconIndex, Entity>();

        public Slot236RandomWildController(ISlot236Config config, IReelEngine reelEngine)
        {
            _reelEngine = reelEngine;
            _randomWildIconId = config.RandomWildIconId;
        }

        public void Subscribe()
        {
            _reelEngine.SlotsAccelerated += Clear;
        }

        public void Register(IconIndex index)
        {
            // The entity is placed at the reel engine's position for this index.
            var itemPosition = _reelEngine.GetIconPositionOnReels(index);
            var itemEntity = _reelEngine.EntityFactory.CreateAndInitialize(index.Reel, index.Line, itemPosition, _randomWildIconId);
            itemEntity.Remove(_reelEngine.EntityComponents.EnumerationIndex);
            // If an index equal to one already held is registered again before a Clear,
            // Dictionary.Add throws.
            RandomWilds.Add(index, itemEntity);
        }

        public bool TryGetEntity(int reelIndex, int lineIndex, out Entity resEntity)
        {
            // A linear scan over the keys that compares only Reel and Line. It returns null when
            // no key matches, which leads to the false branch.
            var index = RandomWilds.Keys.FirstOrDefault(i => i.Reel == reelIndex && i.Line == lineIndex);
            if (index != null)
            {
                resEntity = RandomWilds[index];
                return true;
            }
            resEntity = null;
            return false;
        }

        public void Clear()
        {
            // Every entity is unregistered before the map is emptied, so no entity is dropped
            // while still registered.
            foreach (var pair in RandomWilds)
            {
                pair.Value.Unregister();
            }
            RandomWilds.Clear();
        }

        public void Unsubscribe()
        {
            _reelEngine.SlotsAccelerated -= Clear;
        }
    }
}
