/*
 * Rebuilds the static and animated icon draw lists each frame, skipping hidden entities and those
 * positioned above a per-reel Y limit. The limits come from a dictionary supplied by the caller.
 * Entities without a draw animation go to the static list, and the rest go to the animated list
 * with animated icon graphics.
 */
using System.Collections.Generic;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace ZALVETIA.Machines.Slot.Slot.Slot146.ExpandableReel
{
    internal class ExpandableReelUpdateRenderSystem : UpdateRenderSystem
    {
        /// <summary>
        /// Write-only. Update indexes it by reel index, so it must hold an entry for every reel of
        /// a visible entity before Update runs.
        /// </summary>
        public Dictionary<int, Evtero.Vector2D> VisibleEntitiesPositions { set { _visibleEntitiesPositions=value; } }

        private Dictionary<int, Evtero.Vector2D> _visibleEntitiesPositions;

        public ExpandableReelUpdateRenderSystem(Engine entitiesEngine, IIconModel iconModel, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, EntityComponentCollection components) : base(entitiesEngine, iconModel, iconRenderObject, animIconRenderObject, components)
        {
        }

        public override void Update(Evtero.GameTime time)
        {
            var entities = Drawable.Array;
            // Both lists are emptied every frame, so only entities passing the checks below are
            // drawn.
            if (AnimIconRenderObject.DrawableIcons.Count>0)
            {
                AnimIconRenderObject.DrawableIcons.Clear();
            }
            if (IconRenderObject.DrawableIcons.Count>0)
            {
                IconRenderObject.DrawableIcons.Clear();
            }
            for (uint i = 0; i<entities.Length; i++)
            {
                var entity = entities[i];
                var data = entity.Get<int>(Components.DrawableIndex);
                var reel = entity.Get<int>(Components.ReelIndex);
                var visible = entity.Get<bool>(Components.Visible);
                // Hidden entities are skipped before their position or reel limit is read.
                if (!visible) continue;
                var position = entity.Get<Evtero.Vector2D>(Components.Position);
                var reelLastIconPosition = _visibleEntitiesPositions[reel].Y;
                // An entity is dropped when its Y is below the reel's stored Y. With a limit of
                // 200, an entity at 150 is skipped and one at 200 is drawn.
                if (reelLastIconPosition>position.Y) continue;
                var action = entity.Get<Evtero.Actions.Interval.AbstractIntervalAction>(Components.DrawAnimation);
                // With no draw animation, the static icon graphic is used; otherwise the animated
                // graphic is used and the icon goes to the animated list.
                if (action==null)
                {
                    var icon = new IconsInfo {Icon=IconModel.Icon(data, false, reel), Position=position, Id=data};
                    IconRenderObject.DrawableIcons.Add(icon);
                }
                else
                {
                    var icon = new IconsInfo {Icon=IconModel.Icon(data, true, reel), Position=position, Id=data};
                    AnimIconRenderObject.DrawableIcons.Add(icon);
                }
            }
        }
    }
}
