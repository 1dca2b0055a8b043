using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.Components.MovableIcons
{
    /// <summary>
    /// Lays movable icons over the reels: each icon's node goes into the slot scene's holder (the container
    /// named), placed over its reel and line as the reel engine's config lays the symbols out. Where an empty
    /// icon is given (not -1), the reel's icon under a new movable icon becomes the empty one, so the two don't
    /// show together.
    /// </summary>
    public class ReelsAreaIconMovementController : IIconMovementController, IDisposable
    {
        private readonly IFramePulse _framePulse;
        private readonly IReelEngine _reelEngine;
        private readonly int _emptyIconId;
        private readonly Lazy<ContainerNode> _container;
        private readonly Dictionary<Point, IMovableIcon> _icons = new Dictionary<Point, IMovableIcon>();

        public ReelsAreaIconMovementController(IFramePulse framePulse, IReelEngine reelEngine,
            ISlotSceneProvider slotSceneProvider, string containerName, int emptyIconId)
        {
            _framePulse = framePulse;
            _reelEngine = reelEngine;
            _emptyIconId = emptyIconId;
            _container = new Lazy<ContainerNode>(() => slotSceneProvider.SlotScene.FindById<ContainerNode>(containerName));
        }

        public IList<Point> ExistingPositions => _icons.Keys.ToList();

        public void AddIcon(IMovableIcon icon, Point position)
        {
            RemoveIcon(position);
            icon.CurrentPosition = position;
            icon.Node.TransformModel.Position = GetIconPosition(position);
            _container.Value.AddChild(icon.Node);
            _icons[position] = icon;
            if (_emptyIconId != -1 && GetIconId(position) != _emptyIconId)
            {
                _framePulse.StartActionAsync(GetSetIconAction(position, _emptyIconId));
            }
        }

        public bool IsExists(Point position) => _icons.ContainsKey(position);

        public IMovableIcon GetIcon(Point position) => _icons.TryGetValue(position, out var icon) ? icon : null;

        public void RemoveIcon(Point position)
        {
            if (_icons.Remove(position, out var icon))
            {
                _container.Value.RemoveChild(icon.Node);
            }
        }

        public void RemoveIcons()
        {
            foreach (var position in ExistingPositions)
            {
                RemoveIcon(position);
            }
        }

        public void Dispose() => RemoveIcons();

        /// <summary>The holder's point over a reel (X) and line (Y): the symbols' size from the reels' offset.</summary>
        protected virtual Vector2D GetIconPosition(Point iconIndex)
        {
            var config = _reelEngine.ReelConfig;
            return new Vector2D(iconIndex.X * config.SymbolSize.X + config.Offset.X, iconIndex.Y * config.SymbolSize.Y + config.Offset.Y);
        }

        /// <summary>The icon the reels stopped on at the position (-1 while they have not).</summary>
        protected virtual int GetIconId(Point position)
        {
            var entity = _reelEngine.GetStopedEntity(position.X, position.Y);
            return entity != null ? _reelEngine.EntityComponents.DrawableIndex.Get(entity) : -1;
        }

        protected virtual AbstractIntervalAction GetSetIconAction(Point position, int iconId)
        {
            return new FuncIntervalAction(() => _reelEngine.SetIconId(position.X, position.Y, iconId));
        }
    }
}
