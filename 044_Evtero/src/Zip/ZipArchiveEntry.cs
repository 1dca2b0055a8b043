/*
 * Pairs an entry's central directory record with its local header, and decides whether the entry
 * is a directory.
 */
namespace Evtero.Zip
{
  public class ZipArchiveEntry
  {
    private const int DirectoryAttribute = 0x00000010;

    public readonly CentralDirEntry CentralDirEntry;
    public readonly LocalFileHeader Header;

    internal ZipArchiveEntry(LocalFileHeader header, CentralDirEntry entry)
    {
      CentralDirEntry = entry;
      Header = header;
    }

    /// <summary>
    /// An entry is a directory if its name ends in '/' or '\', or if it carries the DOS directory
    /// attribute. An empty name is judged by the attribute alone.
    /// </summary>
    public bool IsDirectory
    {
      get
      {
        var nameLength = CentralDirEntry.FileName.Length;
        return nameLength > 0 && (CentralDirEntry.FileName[nameLength - 1] == '/' || CentralDirEntry.FileName[nameLength - 1] == '\\')
               || HasDosAttributes(DirectoryAttribute);
      }
    }

    /// <summary>
    /// True only when the host is MS-DOS or Windows NT and every requested bit is set in the
    /// external attributes.
    /// </summary>
    private bool HasDosAttributes(int attributes)
    {
      return (CentralDirEntry.HostSystem == HostSystem.MsDos || CentralDirEntry.HostSystem == HostSystem.WindowsNT)
             && (CentralDirEntry.ExternalAttr & attributes) == attributes;
    }
  }
}
