using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Models
{
    /// <summary>A particle flown from a removed rock: its scene (the particles are V3 scenes) and its states' animations.</summary>
    internal class ParticleViewModel
    {
        public ParticleViewModel(AbstractNode particle)
        {
            Particle = particle;
        }

        public AbstractNode Particle { get; }

        /// <summary>The animation of the particle's state (an empty one where its scene has no such state).</summary>
        public AbstractIntervalAction GetActionByState(string state) => Particle.GetAnimation(state);
    }
}
