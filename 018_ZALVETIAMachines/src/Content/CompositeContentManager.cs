using System.IO;
using System.Threading.Tasks;
using Evtero;
using Evtero.Content;
using Evtero.Storage;
using ZALVETIA.Machines.Shared;

namespace ZALVETIA.Machines.Content
{
    /// <summary>
    /// The content of a machine's package (its zip, named with or without ".zip") over the content of a parent: what the
    /// package holds loads from it, anything else from the parent (the game's common package, the host's content).
    /// </summary>
    public class CompositeContentManager : AbstractContentManager
    {
        private readonly IStorage _package;
        private readonly IContentManager _parent;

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

        /// <summary>What the package lacks is the parent's, kept in the parent's cache.</summary>
        protected override object ReadResource(ResourceInfo info)
        {
            return PackageHolds(info.Name) || _parent == null ? base.ReadResource(info) : _parent.Load(info);
        }

        protected override Task<object> ReadResourceAsync(ResourceInfo info)
        {
            return PackageHolds(info.Name) || _parent == null ? base.ReadResourceAsync(info) : _parent.LoadAsync(info);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _package?.Dispose();
            }
        }
    }
}
