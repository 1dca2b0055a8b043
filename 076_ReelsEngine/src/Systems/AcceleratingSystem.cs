using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using Evtero.Utils;
using ReelsEngine.Components;
using ReelsEngine.EntityTools;

namespace ReelsEngine.Systems
{
	/// <summary>
	/// Sets symbols in motion: each started symbol gets a velocity curve from its current speed
	/// to the target speed, stepped once a frame; a reel is reported accelerated when all its
	/// started symbols reach the target speed.
	/// </summary>
	public class AcceleratingSystem : AbstractSystem
	{
		protected readonly InternalReelsConfig Config;
		protected readonly EntityComponentCollection Components;
		private readonly IArrayHolder<Entity> _symbols;
		private readonly IArrayHolder<Entity> _accelerating;
		private readonly Dictionary<int, HashSet<Entity>> _pending = new Dictionary<int, HashSet<Entity>>();
		private readonly List<int> _acceleratedReels = new List<int>();

		public event Action<int> ReelAccelerated;
		public event Action<Entity> EntityAccelerated;

		public AcceleratingSystem(Engine engine, InternalReelsConfig config, EntityComponentCollection components)
			: base(engine)
		{
			Config = config;
			Components = components;
			_symbols = engine.GetEntities(engine.GetFilterByIndex(Components.Position, Components.ReelIndex));
			_accelerating = engine.GetEntities(engine.GetFilterByIndex(Components.Velocity, Components.AccelerationInterpolate));
		}

		/// <summary>
		/// Starts every symbol of the reel from rest; the time is in frames.
		/// </summary>
		public void StartReel(int reel, Vector2D velocity, float time)
		{
			foreach (var entity in _symbols.Array)
			{
				if (entity.Get(Components.ReelIndex) == reel)
					Start(entity, reel, velocity, time);
			}
		}

		public void StartEntity(int reel, int line, Vector2D velocity, float time)
		{
			foreach (var entity in _symbols.Array)
			{
				if (entity.Get(Components.ReelIndex) == reel && entity.Get(Components.LineIndex) == line)
					Start(entity, reel, velocity, time);
			}
		}

		/// <summary>
		/// Changes the speed of the moving symbols of the reel, from their current speed; those braking to their stop keep to it.
		/// </summary>
		public void AccelerateReel(int reel, Vector2D velocity, float time)
		{
			foreach (var entity in _symbols.Array)
			{
				if (entity.Get(Components.ReelIndex) == reel && entity.HasComponent<Vector2D>(Components.Velocity.ComponentIndex)
					&& !entity.HasComponent<BrakingCalculationInfo>(Components.BrakingCalculationInfo.ComponentIndex)
					&& !entity.HasComponent<VelocityInterpolation>(Components.BrakingInterpolate.ComponentIndex))
					Accelerate(entity, reel, entity.Get(Components.Velocity), velocity, time);
			}
		}

		protected virtual void Accelerate(Entity entity, int reel, Vector2D from, Vector2D to, float time)
		{
			var curve = new VelocityInterpolation()
				.WithParameters(time, from, to, Vector2D.LinearInterpolationDelegate)
				.WithTimeFunction(Config.GetStartEasing(reel) ?? MathHelper.LinearFloatInterpolationDelegate);

			// A symbol stopped before is set moving again from a clean state.
			entity.Remove(Components.AfterBraking);
			entity.Remove(Components.BrakingInterpolate);
			entity.Remove(Components.BrakingCalculationInfo);
			entity.Add(Components.Velocity, from);
			entity.Add(Components.MaxVelocity, to);
			entity.Add(Components.RelocatedFlag, 0);
			entity.Add(Components.AccelerationInterpolate, curve);
		}

		/// <summary>
		/// A symbol started from rest, whose reel is reported accelerated once its started symbols reach their speed; a change of
		/// speed (AccelerateReel: an anticipation's speed-up) reports none, as the reel was started before.
		/// </summary>
		private void Start(Entity entity, int reel, Vector2D velocity, float time)
		{
			Accelerate(entity, reel, Vector2D.Zero, velocity, time);
			if (!_pending.TryGetValue(reel, out var pending))
				_pending[reel] = pending = new HashSet<Entity>();
			pending.Add(entity);
		}

		public override void Update(GameTime time)
		{
			foreach (var entity in _accelerating.Array)
			{
				var curve = entity.Get(Components.AccelerationInterpolate);
				curve.Step(1f);
				entity.Set(Components.Velocity, curve.Value);
				if (curve.IsDone)
				{
					entity.Remove(Components.AccelerationInterpolate);
					EntityAccelerated?.Invoke(entity);
				}
			}

			// A symbol leaves the pending set once its curve is gone, whether it ended or a stop
			// dropped it.
			_acceleratedReels.Clear();
			foreach (var pair in _pending)
			{
				if (pair.Value.Count == 0)
					continue;
				pair.Value.RemoveWhere(e => !e.HasComponent<VelocityInterpolation>(Components.AccelerationInterpolate.ComponentIndex));
				if (pair.Value.Count == 0)
					_acceleratedReels.Add(pair.Key);
			}
			foreach (var reel in _acceleratedReels)
				ReelAccelerated?.Invoke(reel);
		}
	}
}
