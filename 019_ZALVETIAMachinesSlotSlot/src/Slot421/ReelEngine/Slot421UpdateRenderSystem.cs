/*
 * Each update rebuilds three draw lists from the drawable entities. Visible entities without an
 * animation go to the static icon object. Entities animated by an interval action go to the
 * animated object, except ids found in _wildIcons while AnimateOverFrame is set, which go to the
 * nudge object instead.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.ReelEngine
{
    public class Slot421UpdateRenderSystem : UpdateRenderSystem
    {
        private readonly IReelsIconsObject _nudgeAnimIconRenderObject;
        private readonly IList<int> _wildIcons;
        private readonly Slot421ReelEngineStateProvider _reelEngineStateProvider;

        public Slot421UpdateRenderSystem(
            Engine entitiesEngine,
            IIconModel iconModel,
            IReelsIconsObject iconRenderObject,
            IReelsIconsObject animIconRenderObject,
            EntityComponentCollection components,
            IReelsIconsObject nudgeAnimIconRenderObject,
            IList<int> wildIcons,
            Slot421ReelEngineStateProvider reelEngineStateProvider)
            : base(entitiesEngine, iconModel, iconRenderObject, animIconRenderObject, components)
        {
            _nudgeAnimIconRenderObject = nudgeAnimIconRenderObject;
            _wildIcons = wildIcons;
            _reelEngineStateProvider = reelEngineStateProvider;
        }

        public override void Update(Evtero.GameTime time)
        {
            var entities = Drawable.Array;

            // Clearing every frame means an entity that becomes hidden, or changes category, drops
            // out of its old list at once.
            if (AnimIconRenderObject.DrawableIcons.Count > 0) AnimIconRenderObject.DrawableIcons.Clear();
            if (IconRenderObject.DrawableIcons.Count > 0) IconRenderObject.DrawableIcons.Clear();
            if (_nudgeAnimIconRenderObject.DrawableIcons.Count > 0) _nudgeAnimIconRenderObject.DrawableIcons.Clear();

            for (uint i = 0; i < entities.Length; i++)
            {
                var id = entities[i].Get(Components.DrawableIndex);
                var reel = entities[i].Get(Components.ReelIndex);
                var isVisible = entities[i].Get(Components.Visible);

                // Hidden entities are skipped before position and animation are read.
                if (!isVisible)
                {
                    continue;
                }

                var velocity = entities[i].Get(Components.Velocity);
                var position = entities[i].Get(Components.Position);

                // Stationary icons snap to whole pixels by integer truncation, e.g. (10.7, 3.2)
                // draws at (10, 3). Moving icons keep their fractional position.
                var drawPosition = Evtero.Vector2D.Zero.Equals(velocity)
                    ? new Evtero.Vector2D((int)position.X, (int)position.Y)
                    : position;

                var drawAnimation = entities[i].Get(Components.DrawAnimation);

                if (drawAnimation == null)
                {
                    var iconInfo = new IconsInfo
                    {
                        Icon = IconModel.Icon(id, false, reel),
                        Position = drawPosition,
                        Id = id
                    };

                    IconRenderObject.DrawableIcons.Add(iconInfo);
                }
                else if (drawAnimation is AbstractIntervalAction)
                {
                    var iconInfo = new IconsInfo
                    {
                        Icon = IconModel.Icon(id, true, reel),
                        Position = drawPosition,
                        Id = id
                    };

                    // Takes priority over the animated list only while the shared flag is set.
                    // When the flag is cleared, the same icons return to AnimIconRenderObject on
                    // the next update.
                    if (IconIsScatter(iconInfo) && _reelEngineStateProvider.AnimateOverFrame)
                    {
                        _nudgeAnimIconRenderObject.DrawableIcons.Add(iconInfo);
                    }
                    else
                    {
                        AnimIconRenderObject.DrawableIcons.Add(iconInfo);
                    }
                }
            }
        }
        
        /// <summary>
        /// Copies the id list on every call and scans it linearly. Any id contained in _wildIcons
        /// counts as a match.
        /// </summary>
        private bool IconIsScatter(IconsInfo info) => _wildIcons.ToList().Any(icon => icon == info.Id);
    }
}
