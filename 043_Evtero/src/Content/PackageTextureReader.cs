/*
 * Loads a Texture2D from a package. When the caller passed no texture options, it first looks for
 * an options entry under the same name and, if one exists, wraps its image option and mip setting
 * into a TextureResourceInfo. The texture is then decoded by the manager's plain stream path.
 */
using System;
using System.Threading.Tasks;
using Evtero.Graphics;
using Evtero.Resource.Package;
using Evtero.Resource.Texture;

namespace Evtero.Content;

public class PackageTextureReader : IPackageTypeReader<Texture2D>
{
    public Texture2D ReadType(ResourceInfo info, Package package, PackageContentManager manager)
    {
        // A TextureResourceInfo supplied by the caller wins; package options are read only when
        // none was given.
        if (!(info is TextureResourceInfo))
        {
            var optionRes = package.ReadResource<TextureOptionResource>(info.Name);
            // With no options entry, the original info is passed on unchanged.
            if (optionRes != null)
            {
                info = new TextureResourceInfo(info.Type, info.Name, optionRes.ImageOption, optionRes.GenerateMips);
            }
        }
        // ReadFromStream skips the reader lookup, so this does not dispatch back into this reader.
        // The direct cast throws if the result is not a Texture2D.
        return (Texture2D)manager.ReadFromStream(info);
    }

    public async Task<Texture2D> ReadTypeAsync(ResourceInfo info, Package package, PackageContentManager manager)
    {
        if (!(info is TextureResourceInfo))
        {
            var optionRes = package.ReadResource<TextureOptionResource>(info.Name);
            if (optionRes != null)
            {
                info = new TextureResourceInfo(info.Type, info.Name, optionRes.ImageOption, optionRes.GenerateMips);
            }
        }
        // Unlike the synchronous path, as gives null instead of throwing on a result that is not a
        // texture.
        return await manager.ReadFromStreamAsync(info) as Texture2D;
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
