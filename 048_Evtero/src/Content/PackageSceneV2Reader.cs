/*
 * Reads the SceneV2Resource stored under info.Name in the package. It builds the SceneObject with
 * the V3 SceneBuilder, using the manager's game and its support content manager. A missing
 * resource returns null without throwing.
 */
using System;
using Evtero.Exceptions;
using Evtero.Resource.Package;
using Evtero.Resource.Scene.V3;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V3;

namespace Evtero.Content
{
    /// <summary>
    /// Builds a scene object from a package resource. Any failure, including in the build, is
    /// wrapped in EvteroOperationFailedException.
    /// </summary>
    public class PackageSceneV2Reader : IPackageTypeReader<SceneObject>
    {
        public SceneObject ReadType(ResourceInfo info, Package package, PackageContentManager manager)
        {
            try {
                var resource = package.ReadResource<SceneV2Resource>(info.Name);
                if (resource != null) {
                    var builder = new SceneBuilder(manager.Game, manager.Support.ContentManager);

                    // Caching is turned off only when a resource was found, and this happens
                    // before the build runs, so it stays off even if BuildScene then throws.
                    info.DisableCaching();
                    return builder.BuildScene(resource);
                }
            } catch(Exception e) {
                throw new EvteroOperationFailedException("Failed to read/build scene", e);
            }

            return null;
        }

        public object ReadObject(ResourceInfo info, Package package, PackageContentManager manager)
        {
            return ReadType(info, package, manager);
        }
    }
}
