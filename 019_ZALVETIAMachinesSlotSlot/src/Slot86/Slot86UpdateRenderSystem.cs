/*
 * Rebuilds the four icon draw lists from the visible drawable entities on each Update. Icons with
 * ids above 100 go to the long icon render objects and the rest to the standard ones, and each
 * group is split by whether the entity carries an interval draw animation. The two long render
 * objects come from their setters and must be set before the first Update, which clears them
 * unconditionally.
 */
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    /// <summary>
    /// UpdateRenderSystem, that supports long icons of special sizes in the slot86 game
    /// </summary>
    internal class Slot86UpdateRenderSystem : UpdateRenderSystem
    {
        private IReelsIconsObject _longIconRenderObject;
        private IReelsIconsObject _longAnimIconRenderObject;

        public Slot86UpdateRenderSystem(Engine entitiesEngine, IIconModel iconModel, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, EntityComponentCollection components)
            : base(entitiesEngine, iconModel, iconRenderObject, animIconRenderObject, components)
        {
        }

        public void SetLongIconRenderObject(IReelsIconsObject renderObject)
        {
            _longIconRenderObject = renderObject;
        }

        public void SetLongAnimIconRenderObject(IReelsIconsObject renderObject)
        {
            _longAnimIconRenderObject = renderObject;
        }

        public override void Update(GameTime time)
        {
            var entities = Drawable.Array;

            // All four lists are emptied first, so each Update draws only the entities visible at
            // that moment.
            AnimIconRenderObject.DrawableIcons.Clear();
            IconRenderObject.DrawableIcons.Clear();
            _longIconRenderObject.DrawableIcons.Clear();
            _longAnimIconRenderObject.DrawableIcons.Clear();

            for (var i = 0; i < entities.Length; i++)
            {
                var entity = entities[i];
                if (!entity.Get(Components.Visible))
                    continue;

                var iconId = entity.Get(Components.DrawableIndex);
                var reelIndex = entity.Get(Components.ReelIndex);
                var speed = entity.Get(Components.Velocity);
                var pos = entity.Get(Components.Position);

                // Stationary icons are truncated to whole coordinates, e.g. (12.7, 40.3) becomes
                // (12, 40); moving icons keep fractional positions.
                var animPos = Evtero.Vector2D.Zero.Equals(speed) ? new Vector2D((int)pos.X, (int)pos.Y) : pos;

                // Only a DrawAnimation that is an AbstractIntervalAction counts as animated; any
                // other value, or none, uses the static icon.
                var isAnimAction = (entity.Get(Components.DrawAnimation) as AbstractIntervalAction) != null;

                var icon = new IconsInfo { Icon = IconModel.Icon(iconId, isAnimAction, reelIndex), Position = animPos, Id = iconId };

                // Ids of 101 and above go to the long lists; 100 itself stays with the standard
                // ones.
                if (iconId > 100)
                {
                    if (isAnimAction)
                    {
                        _longAnimIconRenderObject.DrawableIcons.Add(icon);
                    }
                    else
                    {
                        _longIconRenderObject.DrawableIcons.Add(icon);
                    }
                }
                else
                {
                    if (isAnimAction)
                    {
                        AnimIconRenderObject.DrawableIcons.Add(icon);
                    }
                    else
                    {
                        IconRenderObject.DrawableIcons.Add(icon);
                    }
                }
            }
        }
    }
}
