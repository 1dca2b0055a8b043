/*
 * Declares an internal provider of interval actions for particle flights.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.AnimationProviders
{
    internal interface IParticleAnimationProvider
    {
        AbstractIntervalAction GetParticleFlyAnimation(ParticleViewModel particleModel, ParticleAnimationData particleAnimationData);
        /// <summary>
        /// Returns a list of actions for many particle view models, which all share one animation
        /// data object.
        /// </summary>
        IList<AbstractIntervalAction> GetParticlesFlyAnimations(IList<ParticleViewModel> particleModels, ParticleAnimationData animationData);
    }
}
