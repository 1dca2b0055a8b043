using System;
using System.Collections.Generic;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Machines;
using ZALVETIA.Machines.Shared;

namespace ZALVETIA.Machines.Slot.Slot.Slot125
{
    /// <summary>
    /// Flies objects from the reels' cells to a target (125's family: 163's keys and cards, 174's free spins and wilds,
    /// 237's coins): each flight loads the fly object's scene into the fly holder, puts it over the cell (its engine's
    /// icons holder, "icons_holder_N" or the slot's "icons_holder", plus the cell's middle), turned as GetRotation says,
    /// hands it to the caller (onStop), flies it to the target and removes it; onFinish runs after its flight.
    /// </summary>
    internal class Slot125FlyingObjectActivatorBase
    {
        private readonly GameComponent _scene;
        private readonly IResourceFactory _resourceFactory;
        private readonly IReadOnlyList<ReelEngine> _reelEngines;
        private readonly string _flyObjectName;
        private readonly SceneVersion _version;
        private readonly string _flyHolderName;
        private readonly string _flyTargetName;
        private readonly Slot125ActionActivatorProvider _actionActivatorProvider;
        private readonly List<GameComponent> _flyingObjects = new List<GameComponent>();

        public Slot125FlyingObjectActivatorBase(GameComponent scene, Game game, IResourceFactory resourceFactory,
            IReadOnlyList<ReelEngine> reelEngines, string flyObjectName, SceneVersion version, string flyHolderName,
            string flyTargetName)
        {
            _scene = scene;
            _resourceFactory = resourceFactory;
            _reelEngines = reelEngines;
            _flyObjectName = flyObjectName;
            _version = version;
            _flyHolderName = flyHolderName;
            _flyTargetName = flyTargetName;
            _actionActivatorProvider = new Slot125ActionActivatorProvider(game.FramePulse);
        }

        protected GameComponent FlyHolder => _scene.FindById(_flyHolderName);

        protected GameComponent FlyTarget => _scene.FindById(_flyTargetName);

        public void StartFlying(int engineIndex, int reelIndex, int lineIndex, Action<GameComponent> onStop = null, Action onFinish = null)
        {
            var flyObject = Utils.Load(_resourceFactory, _flyObjectName, _version);
            FlyHolder.AddChild(flyObject);
            _flyingObjects.Add(flyObject);
            var transform = flyObject.GetTransformModel();
            transform.Position = GetPosition(flyObject, engineIndex, reelIndex, lineIndex);
            transform.Angle = GetRotation(flyObject, engineIndex, reelIndex, lineIndex);
            onStop?.Invoke(flyObject);
            _actionActivatorProvider.StartAction(GetFlyAction(flyObject, engineIndex, reelIndex, lineIndex), () =>
            {
                _flyingObjects.Remove(flyObject);
                flyObject.RemoveFromParentAndDispose();
                onFinish?.Invoke();
            });
        }

        public void Pause(bool pause)
        {
            _actionActivatorProvider.Pause(pause);
        }

        public void Stop()
        {
            _actionActivatorProvider.Stop();
            _flyingObjects.ForEach(flyObject => flyObject.RemoveFromParentAndDispose());
            _flyingObjects.Clear();
        }

        /// <summary>The flight: the object moved to the target.</summary>
        protected virtual AbstractIntervalAction GetFlyAction(GameComponent flyObject, int engineIndex, int reelIndex, int lineIndex)
        {
            return Utils.CreateMoveToObject(flyObject, FlyTarget, _version);
        }

        /// <summary>The middle of the cell, in the fly holder.</summary>
        protected virtual Vector2D GetPosition(GameComponent flyObject, int engineIndex, int reelIndex, int lineIndex)
        {
            var iconsHolder = _scene.FindById($"icons_holder_{engineIndex}") ?? _scene.FindById("icons_holder");
            var symbolSize = _reelEngines[engineIndex].ReelConfig.SymbolSize;
            var cell = iconsHolder.CalculateTransformModel().WorldTransform.Position
                + new Vector2D(symbolSize.X * (reelIndex + 0.5f), symbolSize.Y * (lineIndex + 0.5f));
            return FlyHolder.CalculateWorldToLocal(cell);
        }

        /// <summary>The object's angle at the cell (degrees): turned to its target, as drawn pointing right (invented).</summary>
        protected virtual float GetRotation(GameComponent flyObject, int engineIndex, int reelIndex, int lineIndex)
        {
            var toTarget = FlyHolder.CalculateWorldToLocal(FlyTarget.CalculateTransformModel().WorldTransform.Position)
                - GetPosition(flyObject, engineIndex, reelIndex, lineIndex);
            return (float)(Math.Atan2(toTarget.Y, toTarget.X) * 180 / Math.PI);
        }
    }
}
