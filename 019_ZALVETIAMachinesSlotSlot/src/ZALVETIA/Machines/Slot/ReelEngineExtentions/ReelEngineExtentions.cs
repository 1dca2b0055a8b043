using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.EntityTools;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.ReelEngineExtentions
{
    /// <summary>
    /// Overlays on a stopped reel: a substitute shows another icon over a cell until its marker's
    /// entities are removed; a sticky wild stays on its cell (reel and line kept on it) until all
    /// sticky entities are removed.
    /// </summary>
    public static class ReelEngineExtentions
    {
        /// <summary>
        /// Draws the substitute icon over the stopped icon at the cell (the icon shown there now
        /// is shownIconIndex), optionally playing its animation. While the reels turn, it stands where the cell stops.
        /// </summary>
        public static Entity SubstituteEntity(this ReelEngine engine, int reelIndex, int lineIndex, int shownIconIndex,
            int substituteIconIndex, bool startAnimation = false, string animation = "")
        {
            var entity = CreateOverlay(engine, reelIndex, lineIndex, substituteIconIndex, SubstituteSystem.SubstituteMarker);
            if (entity != null && startAnimation)
                engine.StartAnimation(entity, animation);
            return entity;
        }

        public static Entity CreateStickyWildIconEntity(this ReelEngine engine, int reelIndex, int lineIndex, int iconIndex)
        {
            var entity = CreateOverlay(engine, reelIndex, lineIndex, iconIndex, StickyWildSystem.StickyWildMarker);
            if (entity != null)
            {
                entity.AddComponent(ComponentNames.ReelIndex, reelIndex);
                entity.AddComponent(ComponentNames.LineIndex, lineIndex);
            }
            return entity;
        }

        /// <summary>
        /// A sticky wild that lands with its animation and the icon's sound.
        /// </summary>
        public static Entity CreateStickyWildEntity(this ReelEngine engine, int reelIndex, int lineIndex, int iconIndex, IIconModel iconModel)
        {
            var entity = engine.CreateStickyWildIconEntity(reelIndex, lineIndex, iconIndex);
            if (entity == null)
                return null;
            engine.StartAnimation(entity, string.Empty);
            var sound = iconModel.GetIconSound(iconIndex);
            if (sound != null)
                sound.Play();
            return entity;
        }

        public static Entity GetStickyIconEntity(this ReelEngine engine, int reelIndex, int lineIndex)
        {
            return GetStickyIconEntity(engine, reelIndex, lineIndex, null);
        }

        /// <summary>
        /// The sticky entity on the cell that shows the icon; null when there is none.
        /// </summary>
        public static Entity GetStickyIconEntity(this ReelEngine engine, int reelIndex, int lineIndex, int iconIndex)
        {
            return GetStickyIconEntity(engine, reelIndex, lineIndex, (int?)iconIndex);
        }

        public static IArrayHolder<Entity> GetStickyEntities(this Engine engine)
        {
            return engine.GetEntities(engine.GetFilterByName(StickyWildSystem.StickyWildMarker));
        }

        public static IArrayHolder<Entity> GetStickyEntities(this ReelEngine reelEngine, Engine engine)
        {
            return engine.GetStickyEntities();
        }

        /// <summary>
        /// Shows the view on the engine's reels at once, reel by reel (a row beyond the visible ones where the view
        /// gives one): each icon entity on a cell that the view holds takes the view's icon.
        /// </summary>
        public static void ForceUpdateNew(this ReelEngine engine, List<List<int>> viewReels)
        {
            var components = engine.EntityComponents;
            var entities = engine.EntitiesEngine.GetEntities(engine.EntitiesEngine.GetFilterByIndex(components.ReelIndex)).Array;
            foreach (var entity in entities)
            {
                var reel = components.ReelIndex.Get(entity);
                var line = components.LineIndex.Get(entity);
                if (reel >= 0 && reel < viewReels.Count && line >= 0 && line < viewReels[reel].Count)
                {
                    components.DrawableIndex.Set(entity, viewReels[reel][line]);
                }
            }
        }

        public static void RemoveAllStickyIconEntities(this Engine engine)
        {
            engine.RemoveEntitiesByFilter(StickyWildSystem.StickyWildMarker);
        }

        /// <summary>
        /// Unregisters every entity that carries the component.
        /// </summary>
        public static void RemoveEntitiesByFilter(this Engine engine, string componentName)
        {
            foreach (var entity in engine.GetEntities(engine.GetFilterByName(componentName)).Array)
                entity.Unregister();
        }

        /// <summary>
        /// Where the cell's icon stands on the reels: the position of the entity stopped on it.
        /// </summary>
        public static Vector2D GetIconPositionOnReels(this IReelEngine engine, IconIndex index)
        {
            return engine.GetStopedEntity(index.Reel, index.Line).Get(engine.EntityComponents.Position);
        }

        /// <summary>
        /// The middle of the cell's icon on the reels: the position of the entity stopped on it and half a symbol.
        /// </summary>
        public static Vector2D GetIconMiddlePosition(this ReelEngine engine, IconIndex index)
        {
            return engine.GetIconMiddlePosition(engine.GetStopedEntity(index.Reel, index.Line));
        }

        /// <summary>The middle of the entity's icon on the reels.</summary>
        public static Vector2D GetIconMiddlePosition(this ReelEngine engine, Entity entity)
        {
            var position = entity.Get<Vector2D>(engine.EntitiesEngine.GetComponentIndex(ComponentNames.Position));
            return position + engine.ReelConfig.SymbolSize / 2f;
        }

        /// <summary>The entity's default animation started (the model's animation under the empty name).</summary>
        public static void StartAnimation(this ReelEngine engine, Entity entity)
        {
            engine.StartAnimation(entity, string.Empty);
        }

        public static void StopAnimation(this ReelEngine engine, Entity entity)
        {
            engine.StopAnimation(entity, string.Empty);
        }

        private static Entity GetStickyIconEntity(ReelEngine engine, int reelIndex, int lineIndex, int? iconIndex)
        {
            var entities = engine.EntitiesEngine;
            var reel = entities.GetComponentIndex(ComponentNames.ReelIndex);
            var line = entities.GetComponentIndex(ComponentNames.LineIndex);
            var drawable = entities.GetComponentIndex(ComponentNames.DrawableIndex);
            foreach (var entity in entities.GetStickyEntities().Array)
            {
                if (entity.Get<int>(reel) == reelIndex && entity.Get<int>(line) == lineIndex
                    && (iconIndex == null || entity.Get<int>(drawable) == iconIndex.Value))
                    return entity;
            }
            return null;
        }

        // An entity over the cell, drawn with the icon and the marker: at the stopped entity's position, or, while the reels
        // still turn, where the engine's entity factory places one.
        private static Entity CreateOverlay(ReelEngine engine, int reelIndex, int lineIndex, int iconIndex, string marker)
        {
            var stoped = engine.GetStopedEntity(reelIndex, lineIndex);
            var position = stoped?.Get<Vector2D>(engine.EntitiesEngine.GetComponentIndex(ComponentNames.Position))
                ?? ((EntityFactory)engine.EntityFactory).CalculateEntityPosition(reelIndex, lineIndex);
            var entity = new Entity(engine.EntitiesEngine);
            entity.AddComponent(ComponentNames.Position, position);
            entity.AddComponent(ComponentNames.DrawableIndex, iconIndex);
            entity.AddComponent(ComponentNames.Visible, true);
            entity.AddComponent(marker, true);
            entity.Register();
            return entity;
        }
    }
}
