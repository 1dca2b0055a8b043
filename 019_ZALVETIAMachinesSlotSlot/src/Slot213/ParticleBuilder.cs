/*
 * Builds particle effects as game components. It loads the scene at the given path through the
 * resource factory passed in at construction, always as a V3 scene.
 */
using ZALVETIA.Machines.Slot.Slot.Slot213;
using Evtero.Components;
using ZALVETIA.Machines.Shared;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot213
{
    class ParticleBuilder : IParticleBuilder
    {
        private readonly IResourceFactory _resourceFactory;

        public ParticleBuilder(IResourceFactory resourceFactory)
        {
            _resourceFactory = resourceFactory;
        }

        public GameComponent Build(string path)
        {
            return ZALVETIA.Machines.Shared.Utils.Load(_resourceFactory, path, ContentSystem.Scenes.SceneVersion.V3);
        }
    }
}
