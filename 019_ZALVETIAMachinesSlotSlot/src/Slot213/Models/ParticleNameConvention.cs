namespace ZALVETIA.Machines.Slot.Slot.Slot213.Models
{
    /// <summary>
    /// The removed rocks' particle scene (213's and 222's; the path is invented: no file names it).
    /// </summary>
    internal class ParticleNameConvention : IParticleNameConvention
    {
        public string ParticleResourcesPath => "slot/particles/particle.object";
    }
}
