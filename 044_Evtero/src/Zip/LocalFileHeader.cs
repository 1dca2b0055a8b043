/*
 * One ZIP local file header, which sits in front of each entry's data. ZipArchive adds SizeOf to
 * the header's offset to find where the data starts.
 */
namespace Evtero.Zip
{
  public class LocalFileHeader
  {
    public static int Signature { get { return 0x04034b50; } }

    public static int BaseSize { get { return 30; } }

    public int ReadedSignature { get; set; }

    public int VersionNeeded { get; set; }

    public int Flag { get; set; }

    public CompressionMethod CompressionMethod { get; set; }

    public int DosTime { get; set; }

    public int Crc { get; set; }

    public int CompressedSize { get; set; }

    public int UncompressedSize { get; set; }

    public int FileNameLength { get; set; }

    public int ExtraFieldLength { get; set; }

    public string FileName { get; set; }

    public byte[] ExtraField { get; set; }

    /// <summary>
    /// The header is 30 fixed bytes plus the name and extra field. An 8-byte name with a 4-byte
    /// extra field gives 42.
    /// </summary>
    public int SizeOf => BaseSize + FileNameLength + ExtraFieldLength;
  }
}
