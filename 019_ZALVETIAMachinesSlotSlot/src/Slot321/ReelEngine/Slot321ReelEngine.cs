/*
 * A reel engine that shifts each reel by an offset from a calculator, so the grid draws as a
 * rhombus. After the base setup, Initialize moves every cached entity of a reel by that reel's
 * offset. GetIconPositionOnReels adds the same offset to a cell's grid position, and the braking
 * system it creates asks the engine for that same offset, so placed icons, looked-up positions and
 * stops agree. The offsets come from the reel heights given at construction, the line count and
 * the symbol size.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.EntityTools;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.ReelEngine
{
    /// <summary>
    /// A rhombus engine of the machines' core engine: each reel shows as many rows as its height gives, its cells shifted
    /// from the grid by the offset calculator (its symbols laid there and its stops braked there), read and written by
    /// cell as a rhombus.
    /// </summary>
    public class Slot321ReelEngine : ZALVETIA.Machines.Core.ReelEngine, IRhombusReelEngine
    {
        private readonly IRhombusReelEngineOffsetCalculator _offsetCalculator;
        /// <summary>
        /// Wrapped as read-only; handed to the calculator for each offset and to the braking
        /// system.
        /// </summary>
        private readonly ReadOnlyCollection<int> _reelsHeight;

        public Slot321ReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel,
            IReelsConfig config, IIconEnumerator iconEnumerator, IRhombusReelEngineOffsetCalculator offsetCalculator, IList<int> reelsHeight)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
        {
            _offsetCalculator = offsetCalculator;
            _reelsHeight = new ReadOnlyCollection<int>(reelsHeight);
        }

        public override ZALVETIA.Machines.Core.ReelEngine Initialize()
        {
            // The base setup comes first, so the offset is added to the positions it sets.
            base.Initialize();
            var positionIndex = EntitiesEngine.GetComponentIndex(ComponentNames.Position);
            for (var reel = 0; reel < InternalConfig.ReelCount; reel++)
            {
                var offset = GetOffset(reel);
                foreach (var entity in EntityCache[reel])
                {
                    entity.Set(positionIndex, entity.Get<Vector2D>(positionIndex) + offset);
                }
            }

            return this;
        }

        public Vector2D GetIconPositionOnReels(Point position)
        {
            // Example: cell (2, 1) with symbol size (100, 80) and offset (10, 5) lies at (210, 85)
            // before reel 2's rhombus offset is added.
            return new Vector2D(position.X * ReelConfig.SymbolSize.X + ReelConfig.Offset.X, position.Y * ReelConfig.SymbolSize.Y + ReelConfig.Offset.Y)
                + GetOffset(position.X);
        }

        public void SetIconId(int reel, int line, int iconId) => ReelEngineExtensions.SetIconId(this, reel, line, iconId);

        public void ForceSetIconId(int reel, int line, int iconId) => ReelEngineExtensions.ForceSetIconId(this, reel, line, iconId);

        protected override BrakingSystem CreateBrakingSystem()
        {
            return new OffsetBrakingSystem(this);
        }

        /// <summary>
        /// Computed again on each call, not cached; the same computation serves placement, position
        /// lookups and braking.
        /// </summary>
        private Vector2D GetOffset(int reel) => _offsetCalculator.CalculateOffset(reel, _reelsHeight, ReelConfig.LineCount, InternalConfig.SymbolSize);

        /// <summary>The rhombus' braking: each reel's stops where the calculator shifts its cells.</summary>
        private sealed class OffsetBrakingSystem : RhombusSlotBrakingSystem
        {
            private readonly Slot321ReelEngine _engine;

            public OffsetBrakingSystem(Slot321ReelEngine engine)
                : base(engine.EntitiesEngine, engine.InternalConfig, engine.ReelConfig, engine._reelsHeight, engine.EntityComponents)
            {
                _engine = engine;
            }

            internal override Vector2D CalculateOffset(int reel) => _engine.GetOffset(reel);
        }
    }
}
