using ContentSystem;
using ContentSystem.Resources;
using Evtero.Components;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// One of a slot's packages as the resource factory its components load from: a resource whose folder
    /// the package holds is loaded and owned by the given owner (the slot's scene when none is given);
    /// any other gives null, so that the next package is asked.
    /// </summary>
    public class ResourceFactoryWrapper : IResourceFactory
    {
        private readonly ResourceFactory _resourceFactory;
        private readonly IContentProvider _contentProvider;
        private readonly GameComponent _scene;

        public ResourceFactoryWrapper(ResourceFactory resourceFactory, IContentProvider contentProvider, GameComponent scene)
        {
            _resourceFactory = resourceFactory;
            _contentProvider = contentProvider;
            _scene = scene;
        }

        public T Load<T>(string name, object owner = null) where T : class
        {
            if (_contentProvider == null || !_contentProvider.Contains(PathUtils.GetFolderPath(name)))
                return null;
            return _resourceFactory.Load<T>(name, owner as GameComponent ?? _scene);
        }
    }
}
