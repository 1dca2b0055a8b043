/*
 * A file system that exposes one extra storage for density-specific resources.
 */
namespace Evtero.Storage
{
    public interface IDensitySpecificSupportingFileSystem : IFileSystem
    {
        IFileStorage DensitySpecificResourcesStorage { get; }
    }
}
