/*
 * Checks how a content hierarchy is built from folders on disk or inside a zip package, and how
 * providers serve it. A folder holding a content file, a zip, or packaged files becomes a node
 * keyed by its slash-separated relative path, and its parent is the nearest such node above.
 * DynamicContentProvider adds run-time registration and unloading on top of a built provider. Each
 * test instance gets its own temporary folder, a NullPlatform pointed at it and a DefaultGame, all
 * torn down in Dispose.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using ContentSystem;
using Evtero;
using Evtero.Content;
using Evtero.Platform.Null;
using Evtero.Storage;
using Xunit;

namespace Automation.Tests
{
    public class ContentSystemTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a folder name of its own.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "content-" + Guid.NewGuid().ToString("N"));
        private readonly NullPlatform _platform;
        private readonly DefaultGame _game;

        public ContentSystemTests()
        {
            _platform = new NullPlatform(new NullPlatformOptions { CurrentDirectory = _folder });
            _game = new DefaultGame(_platform, 1);
        }

        public void Dispose()
        {
            // The game was made on the platform, so it is disposed before it.
            _game.Dispose();
            _platform.Dispose();
            // The package test never writes to disk, so the folder may not exist.
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        private void AddFolder(string path, bool withContent)
        {
            // The content file's text is the folder's own relative path, so a load shows which
            // folder it came from.
            var full = Path.Combine(_folder, path);
            Directory.CreateDirectory(full);
            if (withContent)
                File.WriteAllText(Path.Combine(full, "content"), path);
        }

        /// <summary>Folders a (content), a/b (content), c (none), c/d (content), z (a zip archive).</summary>
        private ContentProvider BuildProvider()
        {
            AddFolder("a", true);
            AddFolder(Path.Combine("a", "b"), true);
            AddFolder("c", false);
            AddFolder(Path.Combine("c", "d"), true);
            AddFolder("z", false);
            // z has no content file, only this archive, yet it is expected to become a node whose
            // manager reads the archive's entries.
            using (var zip = ZipFile.Open(Path.Combine(_folder, "z", "z.zip"), ZipArchiveMode.Create))
            using (var entry = new StreamWriter(zip.CreateEntry("texts/in.txt", CompressionLevel.NoCompression).Open()))
                entry.Write("zipped");

            // The builder walks the storage rooted at the temp folder and returns the root node,
            // keyed by the empty string.
            var root = new ContentHierarchyBuilder(new ContentBuilder(_game)).Build(new FileStorage(_folder));
            return new ContentProvider(new ContentHierarchy(root, null));
        }

        [Fact]
        public void FoldersWithContentBecomeNodesKeyedByTheirRelativePath()
        {
            using var provider = BuildProvider();

            // c holds no content file, so no node is made for it.
            Assert.True(provider.Contains(""));
            Assert.False(provider.Contains("c"));
            using (var b = provider.Get("a/b"))
            {
                Assert.Equal("a", b.Parent.Key);
                // The loaded bytes are the text AddFolder wrote, proving the manager reads a/b's
                // own folder.
                Assert.Equal("a/b", Encoding.UTF8.GetString(b.ContentManager.Load<byte[]>("content")));
            }
            // A folder without content hands its subfolders to the node above it.
            using (var d = provider.Get("c/d"))
                Assert.Equal("", d.Parent.Key);

            // A key with no node throws ContentException rather than giving null.
            Assert.Throws<ContentException>(() => provider.Get("c"));
            using (var z = provider.Get("z"))
                Assert.Equal("zipped", Encoding.UTF8.GetString(z.ContentManager.Load<byte[]>("texts/in.txt")));
        }

        [Fact]
        public void RunTimeContentHangsUnderTheNearestFolderAndCannotBeRegisteredTwice()
        {
            // The wrapper lets content be added at run time; the manager registered below reads
            // from the test folder.
            var provider = new DynamicContentProvider(BuildProvider());
            var manager = new HierarchicContentManager(null, new ContentManager(_game, new FileStorage(_folder)));

            // a/b/extra has no folder. The node is expected to hang under a/b, the nearest
            // existing node on its path.
            provider.RegisterContent("a/b/extra", manager);
            Assert.True(provider.Contains("a/b/extra"));
            using (var extra = provider.Get("a/b/extra"))
                Assert.Equal("a/b", extra.Parent.Key);

            // A key already registered and a key found by the folder scan are both refused, and
            // scanned keys cannot be unregistered either.
            Assert.Throws<ContentException>(() => provider.RegisterContent("a/b/extra", manager));
            Assert.Throws<ContentException>(() => provider.RegisterContent("a", manager));
            Assert.Throws<ContentException>(() => provider.UnregisterContent("a", false));

            provider.UnregisterContent("a/b/extra", false);
            Assert.False(provider.Contains("a/b/extra"));
        }

        [Fact]
        public void ContentInUseIsNotUnloadedAndAFailedLoadGivesItsFoldersUseBack()
        {
            var provider = new DynamicContentProvider(BuildProvider());
            // The parent passed to this manager is null; the provider places the node under a/b
            // anyway.
            provider.RegisterContent("a/b/extra", new HierarchicContentManager(null, new ContentManager(_game, new FileStorage(_folder))));
            // A run-time node held through Get stays loaded.
            using (provider.Get("a/b/extra"))
                Assert.False(provider.Unload("a/b/extra"));

            // c/d's content is no sprite sheet: the load throws, and its folder is left unused.
            Assert.ThrowsAny<Exception>(() => new ContentSystem.Resources.ResourceFactory(provider).Load<Evtero.Sprite.SpriteFrameSheet>("c/d/content"));
            // true means the unload went ahead, unlike the false above for a node still held
            // through Get.
            Assert.True(provider.Unload("c/d"));
        }

        /// <summary>
        /// Each OpenStream returns a new read-only stream over the same bytes, so the archive can
        /// reopen it; Dispose has nothing to release.
        /// </summary>
        private sealed class Bytes : Evtero.Utils.IStreamSource
        {
            private readonly byte[] _data;

            public Bytes(byte[] data) => _data = data;

            public Stream OpenStream() => new MemoryStream(_data, false);

            public void Dispose() { }
        }

        [Fact]
        public void APackagesFoldersBecomeNodesKeyedByTheirPathInTheArchive()
        {
            // leaveOpen keeps zipped usable after the writer's dispose writes the archive's
            // central directory. The bytes are then read back through the engine's own zip reader.
            var zipped = new MemoryStream();
            using (var zip = new ZipArchive(zipped, ZipArchiveMode.Create, true))
            {
                // Each entry holds its own name. sounds contains only a subfolder, so the test
                // expects no node for sounds but one for sounds/only.
                foreach (var name in new[] { "icon.txt", "slot/scene.txt", "slot/popups/win.txt", "sounds/only/beep.txt" })
                    using (var entry = new StreamWriter(zip.CreateEntry(name, CompressionLevel.NoCompression).Open()))
                        entry.Write(name);
            }
            using var package = new ZipStorage(new Evtero.Zip.ZipArchive(new Bytes(zipped.ToArray())), string.Empty);

            using var provider = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(new ContentBuilder(_game)).Build(package), null));

            using (var popups = provider.Get("slot/popups"))
            {
                Assert.Equal("slot", popups.Parent.Key);
                Assert.Equal("", popups.Parent.Parent.Key);
                // The manager resolves names relative to the node's folder, so win.txt rather than
                // the full archive path.
                Assert.Equal("slot/popups/win.txt", Encoding.UTF8.GetString(popups.ContentManager.Load<byte[]>("win.txt")));
            }
            Assert.False(provider.Contains("sounds"));
            Assert.True(provider.Contains("sounds/only"));
        }
    }
}
