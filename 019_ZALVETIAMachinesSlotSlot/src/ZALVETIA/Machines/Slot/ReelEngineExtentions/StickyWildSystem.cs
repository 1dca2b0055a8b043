using Evtero;
using Evtero.Entities;
using Evtero.Utils;
using ReelsEngine.Components;

namespace ZALVETIA.Machines.Slot.ReelEngineExtentions
{
    /// <summary>
    /// Keeps sticky wilds in place while the reels move: each update it takes the reel motion's
    /// component (acceleration or braking) and the velocity off the entities that carry the marker.
    /// </summary>
    public class StickyWildSystem : AbstractSystem
    {
        public const string StickyWildMarker = "StickyWildMarker";

        private readonly string _componentName;
        private readonly IArrayHolder<Entity> _entities;

        public StickyWildSystem(Engine engine, string componentName)
            : base(engine)
        {
            _componentName = componentName;
            _entities = engine.GetEntities(engine.GetFilterByName(StickyWildMarker, componentName));
        }

        public override void Update(GameTime time)
        {
            foreach (var entity in _entities.Array)
            {
                entity.RemoveComponent(_componentName);
                entity.RemoveComponent(ComponentNames.Velocity);
            }
        }
    }
}
