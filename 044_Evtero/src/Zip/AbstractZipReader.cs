using System;
using System.IO;

namespace Evtero.Zip
{
  /// <summary>
  /// Base class for ZIP readers. It owns a BinaryReader over the shared stream, created with
  /// leaveOpen set to true, so disposing a reader never closes the stream. Subclasses decode the
  /// three ZIP record types.
  /// </summary>
  public abstract class AbstractZipReader : Disposable
  {
    private const int MaxVariableData = 65535;

    protected readonly Stream BaseStream;
    protected readonly BinaryReader BinReader;

    protected AbstractZipReader(Stream input)
    {
      BaseStream = input;
      BinReader = new BinaryReader(BaseStream, System.Text.Encoding.UTF8, true);
    }

    /// <summary>
    /// Scans backward one byte at a time for the end-of-central-directory signature. The scan
    /// starts at the last place the 22-byte record can begin and stops 65535 bytes earlier, which
    /// is the longest comment the record allows. For a 100-byte stream it tries positions 78 down
    /// to 0. It returns the record's start, or -1 if no signature is found.
    /// </summary>
    protected long FindCentralDir()
    {
      var maxBackward = BaseStream.Seek(0, SeekOrigin.End) - EndOfCentralDir.BaseSize;
      var minBackward = Math.Max(maxBackward - MaxVariableData, 0);

      do
      {
        if (maxBackward < minBackward)
        {
          return -1;
        }
        BaseStream.Seek(maxBackward--, SeekOrigin.Begin);
      }
      while (BinReader.ReadInt32() != EndOfCentralDir.Signature);
      // The post-decrement in the loop went one position past the match, so this increment
      // restores the matching offset.
      return ++maxBackward;
    }

    internal abstract EndOfCentralDir ReadEndOfCentralDir();

    internal abstract CentralDirEntry ReadCentralDirEntry(long entryOffset);

    internal abstract LocalFileHeader ReadFileHeader(long fileOffset);

	protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        BinReader.Dispose();
      }
    }
  }
}
