using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evtero;
using Evtero.Content;
using Evtero.Storage;
using ZALVETIA.Machines.Shared;

namespace ZALVETIA.Machines.Content
{
    /// <summary>
    /// The content of a machine's package (its zip, named with or without ".zip") over the content of a parent: what the
    /// package holds loads from it (a file, or what a folder's binary package, .bip, holds: its V3 scenes, as the content system
    /// reads such a folder), anything else from the parent (the game's common package, the host's content).
    /// </summary>
    public class CompositeContentManager : AbstractContentManager
    {
        private readonly IStorage _package;
        private readonly IContentManager _parent;
        private readonly Dictionary<string, IContentManager> _binaries = new Dictionary<string, IContentManager>();

        private CompositeContentManager(Game game, IStorage package, IContentManager parent)
            : base(game, ContentManagerLockMode.Optimistic)
        {
            _package = package;
            _parent = parent;
        }

        /// <summary>The package's content (under a folder of it, where one is given) over the parent's (none when null); the
        /// parent stays its owner's.</summary>
        public static CompositeContentManager Build(Game game, IContentManager parent, string packageName, bool caseSensitive = false, string rootDirectory = "")
        {
            var zipName = packageName.EndsWith(".zip") ? packageName : packageName + ".zip";
            // The source holds the storage alone: the manager takes it over and disposes it with itself.
            var package = Utils.GetPackageStorage(game.Platform, zipName, caseSensitive, rootDirectory).Value;
            return new CompositeContentManager(game, package, parent);
        }

        /// <summary>The package's content alone.</summary>
        public static CompositeContentManager Build(Game game, string packageName)
        {
            return Build(game, null, packageName);
        }

        private bool PackageHolds(string name)
        {
            return _package != null && _package.StreamExists(name);
        }

        protected override Stream OpenResourceStream(string name)
        {
            return PackageHolds(name) ? _package.OpenStream(name) : _parent?.OpenStream(name);
        }

        protected override Task<Stream> OpenResourceStreamAsync(string name)
        {
            return PackageHolds(name) ? _package.OpenStreamAsync(name) : _parent?.OpenStreamAsync(name) ?? Task.FromResult<Stream>(null);
        }

        /// <summary>The binary package of the name's folder, read as the content system reads it; null where the folder holds none.</summary>
        private IContentManager Binary(string name)
        {
            var folder = Path.GetDirectoryName(name) ?? string.Empty;
            lock (_binaries)
            {
                if (!_binaries.TryGetValue(folder, out var binary) && _package is IFileStorage files)
                {
                    var storage = folder.Length > 0 ? files.CreateSubStorage(folder) : files;
                    var bip = storage.GetEntries().Where(e => e.Type == StorageEntry.EntryType.File).Select(e => storage.GetFileName(e.Path))
                        .FirstOrDefault(n => n.EndsWith(".bip", StringComparison.OrdinalIgnoreCase));
                    _binaries[folder] = binary = bip != null ? new ContentSystem.ContentBuilder(Game).BuildBinary(storage, folder, bip) : null;
                }
                return binary;
            }
        }

        /// <summary>Where the name is no file of the package but of a type that binary packages hold (a scene), its folder's binary package.</summary>
        private IContentManager BinaryOf(ResourceInfo info)
        {
            return !PackageHolds(info.Name) && PackageTypeReaderManager.DefaultManager.GetReader(info.Type) != null ? Binary(info.Name) : null;
        }

        /// <summary>What the package holds as a file, or in its folder's binary package (a fresh read where that one's is); what
        /// it lacks is the parent's, kept in the parent's cache.</summary>
        protected override object ReadResource(ResourceInfo info)
        {
            if (BinaryOf(info) is { } binary)
            {
                var inFolder = info.NewInstance(Path.GetFileName(info.Name));
                var read = binary.Load(inFolder);
                if (inFolder.IsCachingDisabled)
                    info.DisableCaching();
                if (read != null)
                    return read;
            }
            return PackageHolds(info.Name) || _parent == null ? base.ReadResource(info) : _parent.Load(info);
        }

        protected override Task<object> ReadResourceAsync(ResourceInfo info)
        {
            return BinaryOf(info) != null ? Task.FromResult(ReadResource(info))
                : PackageHolds(info.Name) || _parent == null ? base.ReadResourceAsync(info) : _parent.LoadAsync(info);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                foreach (var binary in _binaries.Values)
                    binary?.Dispose();
                _package?.Dispose();
            }
        }
    }
}
