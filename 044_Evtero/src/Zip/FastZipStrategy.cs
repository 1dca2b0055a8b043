/*
 * Default strategy for ZipArchive. It pairs the field-skipping reader with decoding that passes
 * stored data through unchanged and wraps deflated data in an InflateStream. Any other method
 * throws. Entry testing is not supported, so TestArchive throws under this strategy.
 */
using System.IO;
using Evtero.Exceptions;
using Evtero.Zlib;

namespace Evtero.Zip
{
  public class FastZipStrategy : IZipStrategy
  {
    public AbstractZipReader GetZipReader(Stream input)
    {
      return new FastZipReader(input);
    }

    public Stream GetDecodedStream(Stream input, CompressionMethod method)
    {
      Stream result;
      switch(method)
      {
        case CompressionMethod.Store:
          result = input;
          break;
        case CompressionMethod.Deflate:
          result = new InflateStream(input, WindowBits.Deflate, true);
          break;
        default:
          throw new EvteroOperationFailedException("Unsupported compression method");
      }

      return result;
    }

    public IZipEntryTest GetEntryTest()
    {
      throw new System.NotSupportedException("This archive not supported testing");
    }
  }
}
