using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot57;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57
{
    /// <summary>
    /// The reels of a free-fall slot: each symbol is started on its own, falls out of the window and waits above it;
    /// stopped, it falls back in onto its row with the icon of the answer. Exploded symbols are hidden and the
    /// symbols above them moved down into their place (see FreeFallActionPlanBuilder).
    /// </summary>
    public class FreeFallReelsEngine : ReelEngine
    {
        protected AfterAccelerationSystem AfterAccelerationSystem;

        public FreeFallReelsEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject,
            IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift = false)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
        }

        protected override void CreateInternalConfig(IReelsConfig config)
        {
            InternalConfig = new Slot57InternalReelsConfig(config);
        }

        /// <summary>
        /// Each row's symbol is numbered by its row, as a stop and a fall map it (<see cref="ShowIcon"/>): numbered as a
        /// strip's, bottom up, a stale row's number hid the row a stop maps, which showed that row's old icon.
        /// </summary>
        protected override void InitializeEntities()
        {
            for (var reel = 0; reel < InternalConfig.ReelCount; reel++)
                for (var line = 0; line < InternalConfig.LineCount; line++)
                    EntityCache[reel, line] = EntityFactory.CreateAndInitialize(reel, line, line, 0, (uint)line);
        }

        protected virtual AfterAccelerationSystem CreateAfterAccelerationSystem()
        {
            return new AfterAccelerationSystem(EntitiesEngine, InternalConfig);
        }

        protected override void CreateSystems()
        {
            base.CreateSystems();
            AfterAccelerationSystem = CreateAfterAccelerationSystem();
            // After the movement (600), before the portal (700) would wrap a symbol leaving the window.
            AfterAccelerationSystem.UpdateOrder = 650;
            AfterAccelerationSystem.EntityParked += OnEntityParked;
            AfterAccelerationSystem.EntityLanded += OnEntityLanded;
            AfterAccelerationSystem.Register();
        }

        /// <summary>
        /// Sends the symbol that rested on the row before the spin back onto it, at the speed it was started to, with
        /// the icon given.
        /// </summary>
        public override void StopEntity(int reel, int line, int winIndex)
        {
            IconEnumerator.SetWinIndex(reel, line, winIndex);
            var entity = EntityCache[reel, line];
            CommandSystem.Execute(() =>
            {
                var moving = entity.HasComponent<Vector2D>(EntityComponents.Velocity.ComponentIndex);
                AfterAccelerationSystem.FallTo(entity, line, entity.Get(EntityComponents.MaxVelocity));
                if (!moving)
                    ShowIcon(entity);
            });
        }

        /// <summary>Moves the symbol down onto the row, at the speed given, with the icon the enumerator holds for it.</summary>
        public void MoveEntityTo(Entity entity, int line, Vector2D velocity)
        {
            var inFrames = ToVectorInFrames(velocity);
            CommandSystem.Execute(() =>
            {
                AfterAccelerationSystem.FallTo(entity, line, inFrames);
                ShowIcon(entity);
                SetVisible(entity, true);
            });
        }

        /// <summary>Hides the symbol and takes it out of the window, where it waits to be moved back in.</summary>
        public void HideEntity(Entity entity)
        {
            SetVisible(entity, false);
            CommandSystem.Execute(() => AfterAccelerationSystem.Park(entity));
        }

        private void ShowIcon(Entity entity)
        {
            var reel = entity.Get(EntityComponents.ReelIndex);
            var line = (uint)entity.Get(EntityComponents.PositionInReel);
            IconEnumerator.SetMappedWinIndex(reel, (int)line, line);
            entity.Set(EntityComponents.EnumerationIndex, line);
            entity.Set(EntityComponents.DrawableIndex, IconEnumerator.GetNext(reel, line));
        }

        private void OnEntityParked(Entity entity)
        {
            if (entity.HasComponent<int>(EntityComponents.PositionInReel.ComponentIndex)
                && entity.HasComponent<Vector2D>(EntityComponents.Velocity.ComponentIndex))
                ShowIcon(entity);
        }

        private void OnEntityLanded(Entity entity)
        {
            EntityCache[entity.Get(EntityComponents.ReelIndex), entity.Get(EntityComponents.PositionInReel)] = entity;
            OnEntityStoped(entity);
        }
    }
}
