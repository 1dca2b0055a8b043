/*
 * Reads a textured mesh resource from a package for the given index and vertex types and pairs its
 * mesh with a texture loaded by name through Support.ContentManager. The generic arguments fix
 * both the resource type read from the package and the frames type returned. The static builders
 * accept any IContentManager and return null for a null resource.
 */
using System.Threading.Tasks;
using Evtero.Graphics;
using Evtero.Resource.Mesh;
using Evtero.Resource.Package;

namespace Evtero.Content;

/// <summary>
/// Both type arguments are restricted to unmanaged types.
/// </summary>
public class PackageTexturedMeshReader<TIndex, TVertex> : IPackageTypeReader<TexturedMeshFrames<TIndex, TVertex>> where TIndex : unmanaged where TVertex : unmanaged
{
    public TexturedMeshFrames<TIndex, TVertex> ReadType(ResourceInfo info, Package package, PackageContentManager manager)
    {
        // The package entry is read as TexturedMeshResource with the same type arguments as this
        // reader.
        return BuildType(package.ReadResource<TexturedMeshResource<TIndex, TVertex>>(info.Name), manager.Support.ContentManager);
    }

    public Task<TexturedMeshFrames<TIndex, TVertex>> ReadTypeAsync(ResourceInfo info, Package package, PackageContentManager manager)
    {
        return BuildTypeAsync(package.ReadResource<TexturedMeshResource<TIndex, TVertex>>(info.Name), manager.Support.ContentManager);
    }

    public object ReadObject(ResourceInfo info, Package package, PackageContentManager manager)
    {
        return ReadType(info, package, manager);
    }

    public async Task<object> ReadObjectAsync(ResourceInfo info, Package package, PackageContentManager manager)
    {
        return await ReadTypeAsync(info, package, manager);
    }

    public static TexturedMeshFrames<TIndex, TVertex> BuildType(TexturedMeshResource<TIndex, TVertex> resource, IContentManager manager)
    {
        if (resource != null)
        {
            // The texture is loaded before construction, so a failing load throws before any
            // frames object is created.
            var texture = manager.Load<Texture2D>(resource.TextureName);

            return new TexturedMeshFrames<TIndex, TVertex>(resource.Mesh, texture);
        }

        return null;
    }

    public static async Task<TexturedMeshFrames<TIndex, TVertex>> BuildTypeAsync(TexturedMeshResource<TIndex, TVertex> resource, IContentManager manager)
    {
        if (resource != null)
        {
            // Same order as the synchronous builder: the texture load is awaited first, then the
            // frames are constructed.
            var texture = await manager.LoadAsync<Texture2D>(resource.TextureName);

            return new TexturedMeshFrames<TIndex, TVertex>(resource.Mesh, texture);
        }

        return await Task.FromResult<TexturedMeshFrames<TIndex, TVertex>>(null);
    }
}
