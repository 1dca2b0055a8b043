using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Entities;
using ReelsEngine.EntityTools;
using ReelsEngine.V2ToV3Migration;

namespace ReelsEngine.Systems
{
	/// <summary>
	/// Plays the named animations of the animated icons. A symbol playing one carries it in
	/// DrawAnimation, which moves it to the animated layer; the running actions are kept in the
	/// ProcessAnimation set of the service entity and stepped here until they end.
	/// </summary>
	public class AnimationSystem : AbstractSystem
	{
		protected readonly IIconModel IconModel;
		protected readonly EntityComponentCollection Components;
		protected readonly Evtero.Utils.IArrayHolder<Entity> ProcessAnimationEntities;
		protected readonly Evtero.Utils.IArrayHolder<Entity> AnimatedEntities;

		private readonly Dictionary<Entity, Action> _endCallbacks = new Dictionary<Entity, Action>();
		private readonly List<Entity> _ended = new List<Entity>();

		public event Action<Entity> OnAnimStarted;
		public event Action<Entity> OnAnimStopped;

		public AnimationSystem(Engine engine, IIconModel iconModel, EntityComponentCollection components)
			: base(engine)
		{
			IconModel = iconModel;
			Components = components;
			ProcessAnimationEntities = engine.GetEntities(engine.GetFilterByIndex(Components.ProcessAnimation));
			AnimatedEntities = engine.GetEntities(engine.GetFilterByIndex(Components.DrawAnimation));
		}

		/// <summary>
		/// The animation is looked up on the animated icon the symbol shows. An unknown animation
		/// or icon plays nothing and reports the end at once.
		/// </summary>
		public virtual void StartAnimation(Entity entity, string animation, Action onAnimEnded = null)
		{
			var anim = FindAnimation(entity, animation);
			if (anim == null)
			{
				onAnimEnded?.Invoke();
				return;
			}

			var playing = entity.Get(Components.DrawAnimation);
			if (playing != null)
				Finish(entity, playing, true);

			foreach (var processEntity in ProcessAnimationEntities.Array)
			{
				if (processEntity.Get(Components.ProcessAnimation).Add(anim))
					anim.Begin();
			}

			entity.Add(Components.DrawAnimation, anim);
			if (onAnimEnded != null)
				_endCallbacks[entity] = onAnimEnded;
			OnAnimStarted?.Invoke(entity);
		}

		/// <summary>
		/// Stops the symbol's animation when it is the one named; the end callback is not called.
		/// </summary>
		public virtual void StopAnimation(Entity entity, string animation)
		{
			var playing = entity.Get(Components.DrawAnimation);
			if (playing == null || playing != FindAnimation(entity, animation))
				return;
			Finish(entity, playing, true);
		}

		public virtual void StopAllAnimations()
		{
			foreach (var entity in AnimatedEntities.Array)
			{
				var playing = entity.Get(Components.DrawAnimation);
				if (playing != null)
					Finish(entity, playing, true);
			}
		}

		public override void Update(GameTime time)
		{
			var elapsed = (float)time.ElapsedTime.TotalMilliseconds;
			foreach (var processEntity in ProcessAnimationEntities.Array)
			{
				foreach (var anim in processEntity.Get(Components.ProcessAnimation).Array)
				{
					if (!anim.IsDone)
						anim.Step(elapsed);
				}
			}

			_ended.Clear();
			foreach (var entity in AnimatedEntities.Array)
			{
				var playing = entity.Get(Components.DrawAnimation);
				if (playing != null && playing.IsDone)
					_ended.Add(entity);
			}

			foreach (var entity in _ended)
			{
				Finish(entity, entity.Get(Components.DrawAnimation), false);
			}
		}

		protected AbstractIntervalAction FindAnimation(Entity entity, string animation)
		{
			if (entity == null || animation == null)
				return null;
			var icon = IconModel.Icon(entity.Get(Components.DrawableIndex), true, entity.Get(Components.ReelIndex));
			if (icon == null)
				return null;
			icon.GetActions().TryGetValue(animation, out var anim);
			return anim;
		}

		/// <summary>
		/// Takes the animation off the symbol, and out of the running set once no other symbol
		/// plays it; a stopped animation is ended, a finished one calls back.
		/// </summary>
		private void Finish(Entity entity, AbstractIntervalAction anim, bool stopped)
		{
			entity.Remove(Components.DrawAnimation);
			if (!IsPlayedByOther(anim))
			{
				foreach (var processEntity in ProcessAnimationEntities.Array)
					processEntity.Get(Components.ProcessAnimation).Remove(anim);
				if (stopped && !anim.IsDone)
					anim.End();
			}

			_endCallbacks.TryGetValue(entity, out var callback);
			_endCallbacks.Remove(entity);
			OnAnimStopped?.Invoke(entity);
			if (!stopped)
				callback?.Invoke();
		}

		private bool IsPlayedByOther(AbstractIntervalAction anim)
		{
			foreach (var entity in AnimatedEntities.Array)
			{
				if (entity.Get(Components.DrawAnimation) == anim)
					return true;
			}
			return false;
		}
	}
}
