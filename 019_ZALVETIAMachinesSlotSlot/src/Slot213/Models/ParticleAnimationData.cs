using Evtero.Components;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Models
{
    /// <summary>Where the particles fly to, and the states they play as they start and end their flight.</summary>
    internal class ParticleAnimationData
    {
        public ParticleAnimationData(GameComponent objectToFly, string startFlyParticleState, string endFlyParticleState)
        {
            ObjectToFly = (AbstractNode)objectToFly;
            StartFlyParticleState = startFlyParticleState;
            EndFlyParticleState = endFlyParticleState;
        }

        public AbstractNode ObjectToFly { get; }

        public string StartFlyParticleState { get; }

        public string EndFlyParticleState { get; }
    }
}
