/*
 * Builds a TextureSheet from a package resource that lists textures by name. Each frame's texture
 * is loaded through Support.ContentManager, so it may come from any manager in the hierarchy, and
 * is paired with Rectangle.Empty as its region. A missing resource gives null in both the
 * synchronous and asynchronous paths.
 */
using System.Threading.Tasks;
using Evtero.Graphics;
using Evtero.Resource.Package;
using Evtero.Resource.Texture;
using Evtero.Textures;

namespace Evtero.Content;

public class PackageTextureSheetReader : IPackageTypeReader<TextureSheet>
{
    public TextureSheet ReadType(ResourceInfo info, Package package, PackageContentManager manager)
    {
        var resource = package.ReadResource<TextureSheetResource>(info.Name);
        if (resource != null)
        {
            var frameResource = resource.TextureFrames;

            // One frame per TextureFrames entry, in the same order; frames.Length equals that
            // entry count, so the loop covers both arrays.
            var frames = new TextureFrame[frameResource.Length];

            for (var i = 0; i < frames.Length; i++)
            {
                // Each entry is a separate load by name alone, with no texture options; whatever
                // the manager returns, null included, is stored in the frame.
                var texture = manager.Support.ContentManager.Load<Texture2D>(frameResource[i].TextureName);

                // Every frame gets Rectangle.Empty; no region data is taken from the resource
                // here.
                frames[i] = new TextureFrame(texture, Rectangle.Empty);
            }

            return new TextureSheet(frames);
        }

        return null;
    }

    public async Task<TextureSheet> ReadTypeAsync(ResourceInfo info, Package package, PackageContentManager manager)
    {
        var resource = package.ReadResource<TextureSheetResource>(info.Name);
        if (resource != null)
        {
            var frameResource = resource.TextureFrames;

            var frames = new TextureFrame[frameResource.Length];

            for (var i = 0; i < frames.Length; i++)
            {
                // Textures are awaited in order, one at a time, so frame i+1 is not requested
                // until frame i has loaded.
                var texture = await manager.Support.ContentManager.LoadAsync<Texture2D>(frameResource[i].TextureName);

                frames[i] = new TextureFrame(texture, Rectangle.Empty);
            }

            return new TextureSheet(frames);
        }

        return await Task.FromResult<TextureSheet>(null);
    }

    public object ReadObject(ResourceInfo info, Package package, PackageContentManager manager)
    {
        return ReadType(info, package, manager);
    }

    public async Task<object> ReadObjectAsync(ResourceInfo info, Package package, PackageContentManager manager)
    {
        return await ReadTypeAsync(info, package, manager);
    }
}
