using System.Collections.ObjectModel;
using Evtero;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The reels of a rhombus slot: each reel shows as many rows as the machine's column heights give, shifted from
    /// the grid by its braking system's offset.
    /// </summary>
    public abstract class RhombusSlotReelEngine : ReelEngine
    {
        protected RhombusSlotReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject,
            IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
        }

        /// <summary>The rows each reel shows.</summary>
        public abstract ReadOnlyCollection<int> ReelsColumnsHeight { get; }

        public RhombusSlotBrakingSystem RhombusSlotBrakingSystem { get; private set; }

        public override ReelEngine Initialize()
        {
            base.Initialize();
            CreateRhombus();
            return this;
        }

        protected override BrakingSystem CreateBrakingSystem()
        {
            return RhombusSlotBrakingSystem = CreateRhombusSlotBrakingSystem();
        }

        protected virtual RhombusSlotBrakingSystem CreateRhombusSlotBrakingSystem()
        {
            return new RhombusSlotBrakingSystem(EntitiesEngine, InternalConfig, ReelConfig, ReelsColumnsHeight, EntityComponents);
        }

        /// <summary>Shifts each reel's symbols by its offset, where its stops will put them.</summary>
        protected virtual void CreateRhombus()
        {
            var positionIndex = EntitiesEngine.GetComponentIndex(ComponentNames.Position);
            for (var reel = 0; reel < InternalConfig.ReelCount; reel++)
            {
                var offset = RhombusSlotBrakingSystem.CalculateOffset(reel);
                foreach (var entity in EntityCache[reel])
                {
                    entity.Set(positionIndex, entity.Get<Vector2D>(positionIndex) + offset);
                }
            }
        }
    }
}
