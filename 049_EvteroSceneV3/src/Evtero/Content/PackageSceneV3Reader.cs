/*
 * Reads a SceneV3Resource from a package by name and builds a node from it with a SceneBuilder
 * made from the manager's game and content manager. ReadType does the work; ReadObject calls it,
 * ReadTypeAsync runs it on a thread-pool task, and ReadObjectAsync awaits ReadTypeAsync.
 */
using System;
using System.Threading.Tasks;
using Evtero;
using Evtero.Content;
using Evtero.Exceptions;
using Evtero.Resource.Package;
using Evtero.Resource.Scene.V3;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Builders.V3;

namespace Evtero.Content
{
    public class PackageSceneV3Reader : IPackageTypeReader<AbstractNode>
    {
        public AbstractNode? ReadType(ResourceInfo info, Package package, PackageContentManager manager)
        {
            try
            {
                var sceneResource = package.ReadResource<SceneV3Resource>(info.Name);
                // A missing resource returns null before any builder is made or caching is
                // disabled.
                if (sceneResource == null)
                    return null;
                var builder = new SceneBuilder(manager.Game, manager.Support.ContentManager);
                info.DisableCaching();
                return builder.BuildScene(sceneResource);
            }
            catch (System.Exception ex)
            {
                // Any failure, from reading or building, is rewrapped with the original kept as
                // the inner exception.
                throw new EvteroOperationFailedException("Failed to read/build scene", ex);
            }
        }

        public Task<AbstractNode?> ReadTypeAsync(ResourceInfo info, Package package, PackageContentManager manager)
        {
            return Task.Run(() => ReadType(info, package, manager));
        }

        public object? ReadObject(ResourceInfo info, Package package, PackageContentManager manager)
        {
            return ReadType(info, package, manager);
        }

        public async Task<object?> ReadObjectAsync(ResourceInfo info, Package package, PackageContentManager manager)
        {
            return await ReadTypeAsync(info, package, manager);
        }
    }
}
