/*
 * Reads a textured skinned mesh resource from a package and builds a TexturedSkinnedMesh from its
 * skinned mesh and a texture loaded by name. Texture loading goes through Support.ContentManager,
 * so the name resolves across the content hierarchy. The package-facing methods read the resource
 * synchronously and hand it to static builders that accept any IContentManager.
 */
using System.Threading.Tasks;
using Evtero.Graphics;
using Evtero.Resource;
using Evtero.Resource.Package;
using Evtero.Resource.SkinnedMesh;

namespace Evtero.Content;

public class PackageTexturedSkinnedMeshReader : IPackageTypeReader<TexturedSkinnedMesh>
{
    public TexturedSkinnedMesh ReadType(
        ResourceInfo info,
        Package package,
        PackageContentManager manager)
    {
        return BuildType(
            package.ReadResource<TexturedSkinnedMeshResource>(info.Name), manager.Support.ContentManager);
    }

    public Task<TexturedSkinnedMesh> ReadTypeAsync(
        ResourceInfo info,
        Package package,
        PackageContentManager manager)
    {
        // The package entry is read synchronously; only the texture load and construction are
        // asynchronous.
        return BuildTypeAsync(
            package.ReadResource<TexturedSkinnedMeshResource>(info.Name), manager.Support.ContentManager);
    }

    public object ReadObject(
        ResourceInfo info,
        Package package,
        PackageContentManager manager)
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

    public static TexturedSkinnedMesh BuildType(TexturedSkinnedMeshResource resource, IContentManager manager)
    {
        if (resource != null)
        {
            // A null resource skips this load and gives null; otherwise the texture is loaded
            // before the mesh object is created, so a load failure throws first.
            var texture = manager.Load<Texture2D>(resource.TextureName);

            return new TexturedSkinnedMesh(resource.SkinnedMesh, texture);
        }

        return null;
    }

    public static async Task<TexturedSkinnedMesh> BuildTypeAsync(
        TexturedSkinnedMeshResource resource,
        IContentManager manager)
    {
        if (resource != null)
        {
            // Awaited before construction, so the mesh never exists without its texture load
            // having finished.
            var texture = await manager.LoadAsync<Texture2D>(resource.TextureName);

            return new TexturedSkinnedMesh(resource.SkinnedMesh, texture);
        }

        return await Task.FromResult<TexturedSkinnedMesh>(null);
    }
}
