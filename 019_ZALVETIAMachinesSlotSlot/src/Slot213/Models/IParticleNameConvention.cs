/*
 * Supplies the string path for particle resources.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot213.Models
{
    internal interface IParticleNameConvention
    {
        string ParticleResourcesPath { get; }
    }
}
