/*
 * Loads content through an IStorage: stream opening, sync or async, goes to the storage, and
 * decoding is left to AbstractContentManager. The storage is reference-counted: each instance adds
 * one reference when built and releases it when disposed.
 */
using System.IO;
using System.Threading.Tasks;
using Evtero.Storage;
using Evtero.Utils;

namespace Evtero.Content;

public class ContentManager : AbstractContentManager
{
    public readonly IStorage Storage;

    public ContentManager(Game game, IStorage storage) : this(game, storage, ContentManagerLockMode.Optimistic) { }

    public ContentManager(Game game, IStorage storage, ContentManagerLockMode lockMode) : base(game, lockMode)
    {
        Storage = storage;
        // Every constructor chains down to this one, so each instance takes exactly one reference,
        // matched by the Release in Dispose.
        Storage.AddReference();
    }

    public ContentManager(Game game) : this(game, game.Platform.FileSystem.AssetStorage) { }

    protected override Stream OpenResourceStream(string name)
    {
        return Storage.OpenStream(name);
    }

    protected override Task<Stream> OpenResourceStreamAsync(string name)
    {
        return Storage.OpenStreamAsync(name);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Released only on explicit disposal, not from a finalizer path, balancing the
            // reference taken in the constructor.
            Storage.Release();
        }
        base.Dispose(disposing);
    }
}
