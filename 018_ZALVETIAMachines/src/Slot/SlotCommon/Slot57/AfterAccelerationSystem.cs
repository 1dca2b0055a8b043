using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Entities;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.EntityTools;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57
{
    /// <summary>
    /// Runs a free-fall symbol after its acceleration: it falls at full speed until it has left the window at the
    /// bottom, then waits above the window (one symbol above its top, plus the offset) until it is sent to a row. A symbol sent to a row falls until it reaches the row's place and rests there.
    /// </summary>
    public class AfterAccelerationSystem : AbstractSystem
    {
        private readonly InternalReelsConfig _config;
        private readonly float _offset;
        private readonly EntityComponentCollection _components;
        private readonly IArrayHolder<Entity> _moving;
        private readonly HashSet<Entity> _fallingIn = new HashSet<Entity>();

        /// <summary>A symbol has left the window and waits above it.</summary>
        public event Action<Entity> EntityParked;

        /// <summary>A symbol has come to rest on its row.</summary>
        public event Action<Entity> EntityLanded;

        public AfterAccelerationSystem(Engine engine, InternalReelsConfig config, float offset = 0)
            : base(engine)
        {
            _config = config;
            _offset = offset;
            _components = new EntityComponentCollection(engine);
            _moving = engine.GetEntities(engine.GetFilterByIndex(_components.Position, _components.Velocity, _components.ReelIndex));
        }

        private float WindowHeight => _config.VisibleLineCount * _config.SymbolSize.Y;

        /// <summary>
        /// Sends the symbol to the row: at once when it waits above the window or rests in it, else once it has
        /// fallen out of the window.
        /// </summary>
        public void FallTo(Entity entity, int line, Vector2D velocity)
        {
            var position = entity.Get(_components.Position);
            entity.Add(_components.PositionInReel, line);
            entity.Add(_components.FinalPosition, new Vector2D(position.X, line * _config.SymbolSize.Y));
            entity.Add(_components.MaxVelocity, velocity);
            if (!entity.HasComponent<Vector2D>(_components.Velocity.ComponentIndex))
            {
                _fallingIn.Add(entity);
                entity.Add(_components.Velocity, velocity);
            }
        }

        /// <summary>Takes the symbol out of the window: it waits above it, out of motion.</summary>
        public void Park(Entity entity)
        {
            var position = entity.Get(_components.Position);
            _fallingIn.Remove(entity);
            entity.Remove(_components.Velocity);
            entity.Remove(_components.FinalPosition);
            entity.Set(_components.Position, new Vector2D(position.X, -_config.SymbolSize.Y + _offset));
        }

        public override void Update(GameTime time)
        {
            foreach (var entity in _moving.Array.ToArray())
            {
                if (entity.HasComponent<VelocityInterpolation>(_components.AccelerationInterpolate.ComponentIndex))
                    continue;

                var position = entity.Get(_components.Position);
                var sentToRow = entity.HasComponent<Vector2D>(_components.FinalPosition.ComponentIndex);
                if (_fallingIn.Contains(entity))
                {
                    var target = entity.Get(_components.FinalPosition);
                    if (position.Y >= target.Y)
                        Land(entity, target);
                }
                else if (position.Y >= WindowHeight)
                {
                    var velocity = entity.Get(_components.MaxVelocity);
                    Park(entity);
                    if (sentToRow)
                        FallTo(entity, entity.Get(_components.PositionInReel), velocity);
                    EntityParked?.Invoke(entity);
                }
            }
        }

        private void Land(Entity entity, Vector2D target)
        {
            _fallingIn.Remove(entity);
            entity.Set(_components.Position, target);
            entity.Set(_components.LineIndex, entity.Get(_components.PositionInReel));
            entity.Remove(_components.Velocity);
            entity.Remove(_components.MaxVelocity);
            entity.Remove(_components.FinalPosition);
            EntityLanded?.Invoke(entity);
        }
    }
}
