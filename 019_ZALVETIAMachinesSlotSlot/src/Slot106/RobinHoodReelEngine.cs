/*
 * Lays the reels out as a rhombus with columns of 3, 4, 5, 6, 6 and 6 symbols by shifting each
 * reel's entities by the braking system's offset for that reel. When a reel changes direction, its
 * entities lying past the shifted slot height get drawable index -1.
 */
using System.Collections.ObjectModel;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
    class RobinHoodReelEngine : RhombusSlotReelEngine
    {
        private readonly Index _drawableIndex;
        private readonly Index _positionIndex;

        public RobinHoodReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift = false) : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
            ReelDirectionChange += OnDirectionChange;
            _drawableIndex = EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            _positionIndex = EntitiesEngine.GetComponentIndex(ComponentNames.Position);
        }

        private void OnDirectionChange(int reel)
        {
            foreach (var item in EntityCache[reel])
            {
                var position = item.Get<Vector2D>(_positionIndex);
                // Entities at or under SlotSize.Y minus this reel's offset are left as they are.
                if (position.Y <= ReelConfig.SlotSize.Y - RhombusSlotBrakingSystem.CalculateOffset(reel).Y) continue;

                item.Set(_drawableIndex, -1);
            }
        }

        /// <summary>
        /// A new collection is built on each read.
        /// </summary>
        public override ReadOnlyCollection<int> ReelsColumnsHeight { get {  return new ReadOnlyCollection<int>(new int[] { 3, 4, 5, 6, 6, 6 }); } }

        protected override void CreateRhombus()
        {
            var positionIndex = EntitiesEngine.GetComponentIndex(ComponentNames.Position); 
            for (int i = 0; i < InternalConfig.ReelCount; i++)
            {
                foreach (var entity in EntityCache[i])
                {
                    var position = entity.Get<Vector2D>(positionIndex);
                    var offset = RhombusSlotBrakingSystem.CalculateOffset(i);
                    // Example: an entity at (x, 100) with offset (0, 40) is given position (x,
                    // 60).
                    entity.AddComponent(ComponentNames.Position, position - offset);
                }
            }
        }
    }
}
