/*
 * Declares an internal builder that creates a GameComponent from a string path.
 */
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot213
{
    internal interface IParticleBuilder
    {
        GameComponent Build(string path);
    }
}
