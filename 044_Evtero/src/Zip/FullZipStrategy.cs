/*
 * Strategy that reads every record field and supplies ZipEntryTest, so TestArchive works. It
 * decodes stored and deflated data the same way as the fast strategy, but it throws
 * NotSupportedException for other methods.
 */
using System.IO;
using Evtero.Zlib;

namespace Evtero.Zip
{
  public class FullZipStrategy : IZipStrategy
  {
    public AbstractZipReader GetZipReader(Stream input)
    {
      return new PedanticZipReader(input);
    }

    public Stream GetDecodedStream(Stream input, CompressionMethod method)
    {
      Stream result;
      switch (method)
      {
        case CompressionMethod.Store:
          result = input;
          break;
        case CompressionMethod.Deflate:
          result = new InflateStream(input, WindowBits.Deflate, true);
          break;
        default:
          throw new System.NotSupportedException("Unsupported compression method");
      }

      return result;
    }

    public IZipEntryTest GetEntryTest()
    {
      return new ZipEntryTest();
    }
  }
}
