/*
 * Defers commands to the accelerating, braking, render and animation systems. Each public method
 * wraps a call and its arguments in a closure and queues it. Update then runs the whole queue in
 * first-in, first-out order. Callers can therefore issue commands at any time, and the commands
 * take effect only when this system's Update runs in the engine's system order.
 */
using Evtero.Entities;
using System;
using System.Collections.Generic;
using Evtero;

namespace ReelsEngine.Systems
{
	public class CommandSystem : AbstractSystem
	{
		private Queue<Action> routineQueue;
		private AnimationSystem animationSystem;
		private BrakingSystem brakingSystem;
		private AcceleratingSystem acceleratingSystem;
		private UpdateRenderSystem renderSystem;

		public CommandSystem(Engine engine,
			AnimationSystem animationSystem,
			BrakingSystem brakingSystem,
			AcceleratingSystem acceleratingSystem,
			UpdateRenderSystem renderSystem)
			: base(engine)
		{
			this.animationSystem = animationSystem;
			this.brakingSystem = brakingSystem;
			this.acceleratingSystem = acceleratingSystem;
			this.renderSystem = renderSystem;
			this.routineQueue = new Queue<Action>();
		}

		public void Start(int reel, Evtero.Vector2D velocity, float time)
		{
			// The lambda captures the argument values, so later changes by the caller have no
			// effect on the queued call.
			Action routine = () => acceleratingSystem.StartReel(reel, velocity, time);

			routineQueue.Enqueue(routine);
		}

		public void StartEntity(int reel, int line, Evtero.Vector2D velocity, float time)
		{
			Action routine = () => acceleratingSystem.StartEntity(reel, line, velocity, time);

			routineQueue.Enqueue(routine);
		}

		public void ChangeVelocity(int reel, Evtero.Vector2D velocity, float time)
		{
			Action routine = () => acceleratingSystem.AccelerateReel(reel, velocity, time);

			routineQueue.Enqueue(routine);
		}

		public void Stop(int reel)
		{
			Action routine = () => brakingSystem.StopReel(reel);

			routineQueue.Enqueue(routine);
		}

		public void StopEntity(int reel, int line)
		{
			Action routine = () => brakingSystem.StopEntity(reel, line);

			routineQueue.Enqueue(routine);
		}

		public void SetVisible(Entity entity, bool isVisible)
		{
			routineQueue.Enqueue(() => renderSystem.SetVisible(entity, isVisible));
		}

		public void StartAnimation(Entity entity, string animation, Action onAnimEnded)
		{
			Action routine = () => animationSystem.StartAnimation(entity, animation, onAnimEnded);

			routineQueue.Enqueue(routine);
		}

		public void StopAnimation(Entity entity, string animation)
		{
			Action routine = () => animationSystem.StopAnimation(entity, animation);

			routineQueue.Enqueue(routine);
		}

		public void StopAllAnimations()
		{
			Action routine = () => animationSystem.StopAllAnimations();

			routineQueue.Enqueue(routine);
		}

		/// <summary>
		/// Queues an arbitrary action, which runs in order with the other commands.
		/// </summary>
		public void Execute(Action routine)
		{
			routineQueue.Enqueue(routine);
		}

		public override void Update(GameTime time)
		{
			// Count is checked again after each routine, so routines that a running routine
			// enqueues also run within this same Update.
			while (routineQueue.Count > 0)
			{
				routineQueue.Dequeue().Invoke();
			}
		}
	}
}
