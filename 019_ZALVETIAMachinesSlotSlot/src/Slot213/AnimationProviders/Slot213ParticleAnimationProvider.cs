/*
 * Builds fly animations for particles. Each particle plays its start state while moving linearly
 * to the target object and, alongside that, a fixed wait runs; then it plays its end state. The
 * list method builds one such animation per model, in input order, and starts none of them.
 */
using MoveToObject = Evtero.Ext.Actions.Move.MoveToObject;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using Evtero;
using Evtero.Actions.Interval;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.AnimationProviders
{
	internal class Slot213ParticleAnimationProvider : IParticleAnimationProvider
	{
		/// <summary>
		/// Milliseconds of the empty action run beside the start animation and the move, so that
		/// phase lasts at least 1000 ms even if the start state is shorter.
		/// </summary>
		private const int WaitDelay = 1000;

		public virtual AbstractIntervalAction GetParticleFlyAnimation(ParticleViewModel particleModel, ParticleAnimationData particleAnimationData)
		{
			var startParticleAnimation = particleModel.GetActionByState(particleAnimationData.StartFlyParticleState);
			var endParticleAnimation = particleModel.GetActionByState(particleAnimationData.EndFlyParticleState);

			var moveToObject = new MoveToObject(particleModel.Particle, particleAnimationData.ObjectToFly)
			{
				InterpolateFunction = Vector2D.LinearInterpolationDelegate,
				DurationInMilliseconds = startParticleAnimation.DurationInMilliseconds
			};
			var moveObjectParallel = new ParallelInterval(startParticleAnimation, moveToObject,
				new EmptyIntervalAction(WaitDelay));
			// The end state plays only after the start animation, the move and the wait have all
			// finished.
			return new SequenceInterval(moveObjectParallel, endParticleAnimation);
		}

		public IList<AbstractIntervalAction> GetParticlesFlyAnimations(IList<ParticleViewModel> particleModels, ParticleAnimationData animationData)
		{
			var intervalActions = new List<AbstractIntervalAction>();
			foreach (var particleModel in particleModels)
			{
				intervalActions.Add(GetParticleFlyAnimation(particleModel, animationData));
			}

			return intervalActions;
		}
	}
}
