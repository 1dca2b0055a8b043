/*
 * Serves content from a package reached through a PackageReference. Each read first retains the
 * package. It then picks a package-specific reader by the requested type, or falls back to the
 * base class's stream-based reading when no reader is registered, and releases the package in a
 * finally block. Unload frees the package after the base unload, and Dispose disposes the
 * reference after the base dispose.
 */
using System.IO;
using System.Threading.Tasks;
using Evtero.Resource.Package;

namespace Evtero.Content;

public class PackageContentManager : AbstractContentManager
{
    private readonly IPackageTypeReaderManager _typeReaderManager;
    public readonly PackageReference PackageReference;

    public PackageContentManager(Game game, PackageSource packageSource) : this(game, packageSource, ContentManagerLockMode.Optimistic) { }

    public PackageContentManager(Game game, PackageSource packageSource, ContentManagerLockMode lockMode) : base(game, lockMode)
    {
        // Always the shared default reader manager; no constructor lets a caller supply a
        // different one.
        _typeReaderManager = PackageTypeReaderManager.DefaultManager;
        PackageReference = new PackageReference(packageSource);
    }

    protected override object ReadResource(ResourceInfo info)
    {
        // Retained before the try, so the finally releases only a package that was actually
        // obtained.
        var package = PackageReference.AllocRetainPackage();
        object result;
        try
        {
            var reader = _typeReaderManager.GetReader(info.Type);
            if (reader != null)
            {
                result = reader.ReadObject(info, package, this);
            }
            else
            {
                // Types with no package reader take the ordinary stream-based path of the base
                // class.
                result = base.ReadResource(info);
            }
        }
        finally
        {
            PackageReference.ReleasePackage(package);
        }
        return result;
    }

    protected override async Task<object> ReadResourceAsync(ResourceInfo info)
    {
        var package = PackageReference.AllocRetainPackage();
        object result;
        try
        {
            var reader = _typeReaderManager.GetReader(info.Type);
            if (reader != null)
            {
                // The finally runs only after this await completes, so the package stays retained
                // for the whole asynchronous read.
                result = await reader.ReadObjectAsync(info, package, this);
            }
            else
            {
                result = await base.ReadResourceAsync(info);
            }
        }
        finally
        {
            // Runs even if the read throws, so the package is always released.
            PackageReference.ReleasePackage(package);
        }
        return result;
    }

    /// <summary>
    /// The stream path alone, for package readers that only look up options in the package.
    /// </summary>
    public object ReadFromStream(ResourceInfo info) => base.ReadResource(info);

    /// <summary>
    /// Like ReadFromStream, this skips the package reader lookup. That lets a package reader such
    /// as the texture reader call it without being dispatched back to itself.
    /// </summary>
    public Task<object> ReadFromStreamAsync(ResourceInfo info) => base.ReadResourceAsync(info);

    protected override Stream OpenResourceStream(string name)
    {
        // Retained only for the lookup of the named entry; it is released before the caller
        // receives the stream.
        var package = PackageReference.AllocRetainPackage();
        try
        {
            return package.ReadResource<Stream>(name);
        }
        finally
        {
            PackageReference.ReleasePackage(package);
        }
    }

    protected override Task<Stream> OpenResourceStreamAsync(string name)
    {
        // Runs the synchronous open on the thread pool, which does its own retain and release.
        return Task.Run(() =>
        {
            return OpenResourceStream(name);
        });
    }

    public override void UnLoad()
    {
        // The base unload runs first, then the package itself is freed.
        base.UnLoad();
        PackageReference.FreePackage();
    }

    protected override void Dispose(bool disposing)
    {
        // Base disposal comes before disposing the reference here, the reverse of the order
        // ContentManager uses.
        base.Dispose(disposing);
        if (disposing)
        {
            PackageReference.Dispose();
        }
    }
}
