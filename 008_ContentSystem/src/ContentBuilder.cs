using System;
using System.Linq;
using Evtero;
using Evtero.Content;
using Evtero.Storage;
using Evtero.Utils;

namespace ContentSystem
{
    /// <summary>
    /// The content builder of a game: a folder that holds files is content. A folder holding a
    /// binary package (.bip) is read from it, one holding a zip archive from the archive, any other
    /// from its own files; a folder that holds only folders has no content of its own.
    /// </summary>
    public class ContentBuilder : IContentBuilder
    {
        private readonly Game _game;

        public ContentBuilder(Game game)
        {
            _game = game;
        }

        public IHierarchicContentManager Build(IFileStorage storage, string rootPath)
        {
            var files = storage.GetEntries().Where(e => e.Type == StorageEntry.EntryType.File)
                .Select(e => storage.GetFileName(e.Path)).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            if (files.Length == 0)
                return null;

            var bip = files.FirstOrDefault(n => n.EndsWith(".bip", StringComparison.OrdinalIgnoreCase));
            if (bip != null)
                return BuildBinary(storage, rootPath, bip);
            var zip = files.FirstOrDefault(n => n.EndsWith(".zip", StringComparison.OrdinalIgnoreCase));
            if (zip != null)
                return BuildZip(storage, rootPath, zip);
            return new HierarchicContentManager(null, new ContentManager(_game, storage));
        }

        public IHierarchicContentManager BuildZip(IFileStorage storage, string rootPath, string zipPath)
        {
            return new HierarchicContentManager(null, new ContentManager(_game, new ZipStorage(storage.CreateZipArchive(zipPath), string.Empty)));
        }

        public IHierarchicContentManager BuildBinary(IFileStorage storage, string rootPath, string bipPath)
        {
            return new HierarchicContentManager(null, new PackageContentManager(_game, storage.CreateBinaryPackage(bipPath, true)));
        }
    }
}
