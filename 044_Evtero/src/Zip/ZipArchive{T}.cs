/*
 * Reads a ZIP archive lazily through strategy T, which supplies the reader, the decoder and the
 * entry test. The first access to entries, OpenStream or TestArchive opens the source stream,
 * takes a reference on it, and builds the entry table with a reader that is disposed immediately
 * afterwards. The stream itself stays open for later entry reads. Dispose clears the table and
 * releases the stream only if that table was built, then disposes the source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evtero.Utils;

namespace Evtero.Zip
{
  public class ZipArchive<T> : Disposable
    where T : IZipStrategy, new()
  {
    private readonly IStreamSource _streamSource;
    private readonly T _zipStrategy;
    private readonly Lazy<ZipInfo> _zipInfo;

    private Stream _baseStream;

    public ZipArchive(IStreamSource streamSource, bool caseSensitive = true)
    {
      _streamSource = streamSource;
      _zipStrategy = new T();
      _zipInfo = new Lazy<ZipInfo>(() =>
        {
          _baseStream = _streamSource.OpenStream();
          _baseStream.AddReference();
          using (var reader = _zipStrategy.GetZipReader(_baseStream))
          {
            return ZipInfo.ReadZipInfo(reader, caseSensitive);
          }
        });      
    }

    public IDictionary<string,ZipArchiveEntry> GetEntries => _zipInfo.Value.Entries;

    public Stream OpenStream(string name)
    {
      Stream resultStream = null;
      ZipArchiveEntry archiveEntry;
      var zipInfo = _zipInfo.Value;
      if (zipInfo.Entries.TryGetValue(name, out archiveEntry))
      {
        // Data starts after the local header. For example, with no prefix, a header at 100 and an
        // 8-byte name, the data begins at 100 + 38 = 138.
        var startReadOffset = zipInfo.OffsetBeforZipfile + archiveEntry.CentralDirEntry.OffsetOfLocalHeader + archiveEntry.Header.SizeOf;
        // Reads are limited to the entry's compressed bytes within the shared stream.
        Stream entryStream = new BoundedInputStream(_baseStream, startReadOffset, archiveEntry.CentralDirEntry.CompressedSize);
        resultStream = _zipStrategy.GetDecodedStream(entryStream, archiveEntry.CentralDirEntry.CompressionMethod);
      }
      // Returns null when no entry has this name.
      return resultStream;
    }

    /// <summary>
    /// Stops at the first entry that fails the check. Under FastZipStrategy, GetEntryTest throws.
    /// </summary>
    public bool TestArchive()
    {
      var entryTest = _zipStrategy.GetEntryTest();
      foreach (var zipEntry in _zipInfo.Value.Entries.Values)
      {
        if (!entryTest.CheckEntry(zipEntry))
        {
          return false;
        }
      }
      return true;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_zipInfo.IsValueCreated)
        {
          _zipInfo.Value.Entries.Clear();
          _baseStream.Release();
        }
        _streamSource.Dispose();
      }
    }

    private class ZipInfo
    {
      public readonly IDictionary<string, ZipArchiveEntry> Entries;
      public readonly long OffsetBeforZipfile;

      public ZipInfo(IDictionary<string, ZipArchiveEntry> entries, long offsetBeforZipfile)
      {
        Entries = entries;
        OffsetBeforZipfile = offsetBeforZipfile;
      }

      public static ZipInfo ReadZipInfo(AbstractZipReader zipReader, bool caseSensitive)
      {
        // When caseSensitive is false, names that differ only in case collide.
        var result = new Dictionary<string, ZipArchiveEntry>(caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);

        var enf = zipReader.ReadEndOfCentralDir();

        // Measures any bytes placed in front of the archive. If the end record is found at 1500,
        // the directory size is 300 and the recorded directory offset is 1000, the prefix is 200
        // bytes and the directory starts at 1200.
        var offsetBeforZipfile = enf.OffsetOfFile - enf.SizeOfCentralDir - enf.OffsetOfCentralDir;

        var entryOffset = offsetBeforZipfile + enf.OffsetOfCentralDir;

        // Only entries counted for this disk are read.
        for (int i = 0; i < enf.EntriesOnThisDisc; ++i)
        {
          var centralDir = zipReader.ReadCentralDirEntry(entryOffset);
          // Advances by the full record size, so the next entry is found even when a reader left
          // the stream elsewhere.
          entryOffset += centralDir.SizeOf;

          var entry = new ZipArchiveEntry(zipReader.ReadFileHeader(offsetBeforZipfile + centralDir.OffsetOfLocalHeader),
                                          centralDir);

          // Dictionary.Add throws ArgumentException on a duplicate name, so an archive with two
          // entries of the same name fails to load.
          result.Add(entry.CentralDirEntry.FileName, entry);
        }

        return new ZipInfo(result, offsetBeforZipfile);
      }
    }
  }
}
