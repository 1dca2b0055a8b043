/*
 * Checks the engine's zip reading and its zlib inflate stream against archives and deflate data
 * made by the .NET base library. The static constructor first points the engine's zlib binding at
 * the system library, so both tests run on native zlib. The first test writes a zip with one
 * stored entry and one deflated entry to a temporary folder. It then reads them back through file
 * storage, an archive over a storage stream, and a storage rooted at a folder inside the archive.
 * The second test feeds raw deflate output to InflateStream, then a copy whose first byte is
 * corrupted.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Evtero.Internal.NativeBindings.ZLib;
using Evtero.Storage;
using Evtero.Utils;
using Evtero.Zlib;
using Xunit;
using CompressionLevel = System.IO.Compression.CompressionLevel;

namespace EngineContent.Tests
{
    public class ZipTests
    {
        /// <summary>
        /// The engine binds zlib as the library its Android build ships (libzlib.so); here that
        /// name is the system's zlib, installed the way the platform's native initializer does.
        /// </summary>
        static ZipTests()
        {
            // A static constructor runs once, before the first test, so the resolver is registered
            // only once; registering a second resolver for the same assembly would throw.
            // Returning IntPtr.Zero for any other name lets the runtime fall back to its default
            // lookup.
            NativeLibrary.SetDllImportResolver(typeof(ZLibNativeImpl).Assembly, (name, assembly, path) =>
                name == "libzlib.so" ? NativeLibrary.Load("libz.so.1") : IntPtr.Zero);
            // Instance is non-public, so it is set by reflection. The resolver above must already
            // be registered when the binding's native calls first load the library.
            typeof(ZLibNative).GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ZLibNativeImpl());
        }

        [Fact]
        public void ZipStorageReadsStoredAndDeflatedEntriesUnderItsRoot()
        {
            var folder = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // Builds the digits 0 to 2999, each followed by a comma: 10 + 180 + 2700 + 8000
                // digits plus 3000 commas make 13,890 characters, long and repetitive enough to be
                // stored truly deflated.
                var long_ = new StringBuilder();
                for (int i = 0; i < 3000; i++)
                    long_.Append(i).Append(',');
                // The archive is disposed before it is read, which writes its central directory;
                // without that the file could not be opened as a zip.
                using (var zip = ZipFile.Open(Path.Combine(folder, "assets.zip"), ZipArchiveMode.Create))
                {
                    using (var w = new StreamWriter(zip.CreateEntry("ui/stored.txt", CompressionLevel.NoCompression).Open()))
                        w.Write("kept as is");
                    using (var w = new StreamWriter(zip.CreateEntry("ui/deflated.txt", CompressionLevel.Optimal).Open()))
                        w.Write(long_.ToString());
                }

                using var files = new FileStorage(folder);
                using var archive = new Evtero.Zip.ZipArchive(new StorageStreamSource(files, "assets.zip"));
                // Rooted at ui, so the names below resolve to ui/stored.txt and ui/deflated.txt. A
                // name with no entry gives null rather than an exception.
                using var storage = new ZipStorage(archive, "ui");

                using (var s = storage.OpenStream("stored.txt"))
                    Assert.Equal("kept as is", new StreamReader(s).ReadToEnd());
                using (var s = storage.OpenStream("deflated.txt"))
                    Assert.Equal(long_.ToString(), new StreamReader(s).ReadToEnd());
                Assert.Null(storage.OpenStream("missing.txt"));
            }
            finally
            {
                // The recursive delete removes the archive too, and runs even when an assertion
                // fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void InflateStreamStopsAtTheEndOfTheDataAndRefusesCorruptData()
        {
            var packed = new MemoryStream();
            // leaveOpen keeps packed usable after disposal, and disposing the DeflateStream writes
            // the final block before the bytes are taken.
            using (var deflate = new DeflateStream(packed, CompressionLevel.Optimal, true))
                deflate.Write(Encoding.ASCII.GetBytes("hello hello hello"));
            var bytes = packed.ToArray();

            using (var inflate = new InflateStream(new MemoryStream(bytes), WindowBits.Deflate, true))
            {
                var buffer = new byte[64];
                // The 17 ASCII bytes of the text come back in one read; the next read returns 0 at
                // the end of the deflate data.
                Assert.Equal(17, inflate.Read(buffer, 0, buffer.Length));
                Assert.Equal(0, inflate.Read(buffer, 0, buffer.Length));
            }

            var corrupt = (byte[])bytes.Clone();
            // Setting every bit of the first byte gives the first block the reserved block type,
            // which inflate must reject on the first read.
            corrupt[0] = 0xFF;
            using (var inflate = new InflateStream(new MemoryStream(corrupt), WindowBits.Deflate, true))
                Assert.Throws<InvalidDataException>(() => inflate.Read(new byte[64], 0, 64));
        }
    }
}
