/*
 * Reads a bitmap font resource from a package and turns it into a BitmapGlyphMap with
 * GlyphMapReader's builders. The builders are given Support.ContentManager, so any further assets
 * the font names are loaded through the hierarchy-aware manager rather than directly from the
 * package. The object-returning methods forward to the typed ones.
 */
using System.Threading.Tasks;
using Evtero.Glyph;
using Evtero.Resource.BitmapFont;
using Evtero.Resource.Package;

namespace Evtero.Content;

public class PackageBitmapGlyphReader : IPackageTypeReader<BitmapGlyphMap>
{
    public BitmapGlyphMap ReadType(
        ResourceInfo info,
        Package package,
        PackageContentManager manager)
    {
        return GlyphMapReader.BuildType(
            package.ReadResource<BitmapFontResource>(info.Name), manager.Support.ContentManager);
    }

    public Task<BitmapGlyphMap> ReadTypeAsync(
        ResourceInfo info,
        Package package,
        PackageContentManager manager)
    {
        // Only the build is asynchronous: the package entry is read synchronously before the
        // returned task exists.
        return GlyphMapReader.BuildTypeAsync(
            package.ReadResource<BitmapFontResource>(info.Name), manager.Support.ContentManager);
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
