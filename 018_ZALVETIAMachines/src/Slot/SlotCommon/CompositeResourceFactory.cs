using System.Collections.Generic;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// A slot's packages asked in their order (its own, the common ones): a resource comes from the first
    /// that holds it.
    /// </summary>
    public class CompositeResourceFactory : IResourceFactory
    {
        private readonly IReadOnlyList<IResourceFactory> _factories;

        public CompositeResourceFactory(IReadOnlyList<IResourceFactory> factories)
        {
            _factories = factories;
        }

        public T Load<T>(string name, object owner = null) where T : class
        {
            foreach (var factory in _factories)
            {
                var resource = factory.Load<T>(name, owner);
                if (resource != null)
                    return resource;
            }
            return null;
        }
    }
}
