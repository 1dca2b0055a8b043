using System.IO;
using Evtero.Utils;

namespace Evtero.Zip
{
  public interface IZipStrategy
  {
    AbstractZipReader GetZipReader(Stream input);
    Stream GetDecodedStream(Stream input, CompressionMethod method);
    IZipEntryTest GetEntryTest();
  }
}
