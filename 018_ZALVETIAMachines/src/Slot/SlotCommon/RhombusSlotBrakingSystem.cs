using System.Collections.ObjectModel;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;
using ReelsEngine.Systems;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Stops the reels of a rhombus slot: a reel shorter than the slot sits off the grid by its offset, and its
    /// symbols brake onto the grid shifted by it.
    /// </summary>
    public class RhombusSlotBrakingSystem : BrakingSystem
    {
        protected readonly InternalReelsConfig _internalReelsConfig;
        protected readonly IReelsConfig _reelsConfig;
        protected readonly ReadOnlyCollection<int> _reelsHeight;

        public RhombusSlotBrakingSystem(Engine engine, InternalReelsConfig internalReelsConfig, IReelsConfig reelsConfig,
            ReadOnlyCollection<int> reelsHeight, EntityComponentCollection components)
            : base(engine, components)
        {
            _internalReelsConfig = internalReelsConfig;
            _reelsConfig = reelsConfig;
            _reelsHeight = reelsHeight;
        }

        /// <summary>A reel's shift from the grid: a shorter reel is centred on the slot's rows (half its missing rows).</summary>
        internal virtual Vector2D CalculateOffset(int reel)
        {
            return new Vector2D(0, _internalReelsConfig.SymbolSize.Y * ((_reelsConfig.LineCount - _reelsHeight[reel]) / 2.0f));
        }

        protected override void StopEntity(Entity entity)
        {
            base.StopEntity(entity);
            entity.Get(Components.BrakingCalculationInfo).Offset = CalculateOffset(entity.Get(Components.ReelIndex));
        }
    }
}
