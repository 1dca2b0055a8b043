/*
 * Checks that both records carry their signatures and that the local header agrees with the
 * central directory record. When flag bit 0x08 is set, the CRC and sizes follow the data in a data
 * descriptor, so those three fields are not compared.
 */
namespace Evtero.Zip
{
  internal class ZipEntryTest : IZipEntryTest
  {
    public bool CheckEntry(ZipArchiveEntry entry)
    {
      var cdf = entry.CentralDirEntry;
      var hdr = entry.Header;

      return cdf.ReadedSignature == CentralDirEntry.Signature
             && hdr.ReadedSignature == LocalFileHeader.Signature

             && hdr.VersionNeeded == cdf.VersionNeeded
             && hdr.Flag == cdf.Flag
             && hdr.CompressionMethod == cdf.CompressionMethod
             && hdr.DosTime == cdf.DosTime
             && ((hdr.Flag & 0x08) != 0
                 || (hdr.Crc == cdf.Crc
                     && hdr.CompressedSize == cdf.CompressedSize
                     && hdr.UncompressedSize == cdf.UncompressedSize))
             && hdr.FileNameLength == cdf.FileNameLength;
    }
  }
}
