/*
 * Narrows scene reading to ContainerNode results by handing every call to one inner
 * PackageSceneV3Reader and converting what it returns.
 */
using System;
using System.Threading.Tasks;
using Evtero;
using Evtero.Content;
using Evtero.Resource.Package;
using Evtero.Resource.Scene.V3;
using Evtero.Scene.V3;

namespace Evtero.Content
{
    public class PackageSceneV3ContainerReader : IPackageTypeReader<ContainerNode>
    {
        private readonly PackageSceneV3Reader _reader = new();

        public ContainerNode? ReadType(ResourceInfo info, Package package, PackageContentManager manager)
        {
            // A direct cast: a built node that is not a ContainerNode throws InvalidCastException,
            // while null passes through.
            return (ContainerNode?)_reader.ReadType(info, package, manager);
        }

        public async Task<ContainerNode?> ReadTypeAsync(ResourceInfo info, Package package, PackageContentManager manager)
        {
            // Uses as, so here a non-container node yields null rather than an exception.
            return await _reader.ReadTypeAsync(info, package, manager) as ContainerNode;
        }

        public object? ReadObject(ResourceInfo info, Package package, PackageContentManager manager)
        {
            // Passed through unconverted, so the object may be any AbstractNode.
            return _reader.ReadObject(info, package, manager);
        }

        public Task<object?> ReadObjectAsync(ResourceInfo info, Package package, PackageContentManager manager)
        {
            return _reader.ReadObjectAsync(info, package, manager);
        }
    }
}
