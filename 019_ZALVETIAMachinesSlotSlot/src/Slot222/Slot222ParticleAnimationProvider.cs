/*
 * Builds a particle's fly animation. The action for the start fly state plays alongside a linear
 * move of the particle to the target object, then a pause follows, then the action for the end fly
 * state plays.
 */
using ZALVETIA.Machines.Slot.Slot.Slot213.AnimationProviders;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using MoveToObject = Evtero.Ext.Actions.Move.MoveToObject;
using Evtero.Actions.Interval;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot222
{
    internal class Slot222ParticleAnimationProvider : Slot213ParticleAnimationProvider
    {
        public override AbstractIntervalAction GetParticleFlyAnimation(ParticleViewModel particleModel, ParticleAnimationData particleAnimationData)
        {
            var startAnimation = particleModel.GetActionByState(particleAnimationData.StartFlyParticleState);
            var endAnimation = particleModel.GetActionByState(particleAnimationData.EndFlyParticleState);
            // The move takes exactly as long as the start animation, so the particle reaches the
            // target object as that animation ends.
            var moveAnimation = new MoveToObject(particleModel.Particle, particleAnimationData.ObjectToFly)
            {
                DurationInMilliseconds = startAnimation.DurationInMilliseconds,
                InterpolateFunction = Vector2D.LinearInterpolationDelegate
            };

            var startAndFlyAnimation = new ParallelInterval(startAnimation, moveAnimation);
            // The pause uses integer division of the start duration by 3, so a 1000 ms start
            // animation gives a 333 ms gap before the end animation.
            return new SequenceInterval(startAndFlyAnimation, new EmptyIntervalAction(startAnimation.DurationInMilliseconds / 3), endAnimation);
        }
    }
}
