/*
 * Reads a sprite resource from a package and builds a SpriteFrameSheet with
 * SpriteFrameSheetReader's builders. The builders are given Support.ContentManager, so assets the
 * sprite refers to are loaded through the hierarchy-aware manager. The object-returning methods,
 * which PackageContentManager calls after finding this reader by type, forward to the typed ones.
 */
using System.Threading.Tasks;
using Evtero.Resource.Package;
using Evtero.Resource.Sprite;
using Evtero.Sprite;

namespace Evtero.Content;

public class PackageSpriteReader : IPackageTypeReader<SpriteFrameSheet>
{
    public SpriteFrameSheet ReadType(
        ResourceInfo info,
        Package package,
        PackageContentManager manager)
    {
        return SpriteFrameSheetReader.BuildType(
            package.ReadResource<SpriteResource>(info.Name), manager.Support.ContentManager);
    }

    public Task<SpriteFrameSheet> ReadTypeAsync(
        ResourceInfo info,
        Package package,
        PackageContentManager manager)
    {
        // The package entry is read synchronously; only the build runs as a task.
        return SpriteFrameSheetReader.BuildTypeAsync(
            package.ReadResource<SpriteResource>(info.Name), manager.Support.ContentManager);
    }

    public object ReadObject(ResourceInfo info, Package package, PackageContentManager manager)
    {
        return ReadType(info, package, manager);
    }

    public async Task<object> ReadObjectAsync(
        ResourceInfo info,
        Package package,
        PackageContentManager manager)
    {
        return await ReadTypeAsync(info, package, manager);
    }
}
