/*
 * In-memory form of one ZIP central directory file header. The readers fill its fields, and
 * ZipArchive uses them to locate each entry's local header and data.
 */
namespace Evtero.Zip
{
  public class CentralDirEntry
  {
    public static int Signature { get { return 0x02014b50; } }

    public static int BaseSize { get { return 46; } }

    public int ReadedSignature { get; set; }

    public int Version { get; set; } // version made

    public int VersionNeeded { get; set; } // version needed

    public int Flag { get; set; }

    public CompressionMethod CompressionMethod { get; set; }

    public int DosTime { get; set; }

    public int Crc { get; set; }

    public int CompressedSize { get; set; }

    public int UncompressedSize { get; set; }

    public int FileNameLength { get; set; }

    public int ExtraFieldLength { get; set; }

    public int CommentLength { get; set; }

    public int DiscStartNum { get; set; }

    public int InternalAttr { get; set; }

    public int ExternalAttr { get; set; }

    public int OffsetOfLocalHeader { get; set; }

    public string FileName { get; set; }

    public byte[] ExtraField { get; set; }

    public string Comment { get; set; }

    /// <summary>
    /// The upper byte of version-made-by identifies the host system. For example, Version 0x0314
    /// gives 3.
    /// </summary>
    public HostSystem HostSystem => (HostSystem) ((Version >> 8) & 0xff);

    /// <summary>
    /// Total byte length of this record in the directory, used to step to the next entry. With an
    /// 8-byte name and no extra field or comment, this is 46 + 8 = 54.
    /// </summary>
    public int SizeOf => BaseSize + FileNameLength + ExtraFieldLength + CommentLength;
  }
}
