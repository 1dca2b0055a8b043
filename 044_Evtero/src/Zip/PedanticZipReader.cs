/*
 * Reads every field of the three ZIP record types in on-disk order, including names, extra fields
 * and comments. Signatures are stored as read rather than checked here; ZipEntryTest compares them
 * later. Like the fast reader, it locks the base stream for each record.
 */
using System.IO;
using System.Text;
using Evtero.Exceptions;

namespace Evtero.Zip
{
  internal class PedanticZipReader : AbstractZipReader
  {
    public PedanticZipReader(Stream input)
      : base(input)
    {
    }

    internal override EndOfCentralDir ReadEndOfCentralDir()
    {
      var result = new EndOfCentralDir();

      lock (BaseStream)
      {
        // locate CentralDir offset
        var centralDirOffset = FindCentralDir();
        if (centralDirOffset == -1)
        {
          throw new EvteroOperationFailedException("Could not found central dir");
        }

        result.OffsetOfFile = centralDirOffset;

        // Skipping 4 bytes passes only the signature. The fields that follow take 2+2+2+2+4+4+2 =
        // 18 bytes, which with the signature makes the 22-byte BaseSize.
        BaseStream.Seek(centralDirOffset + 4, SeekOrigin.Begin);

        result.NumOfThisDisc = BinReader.ReadInt16();
        result.StartCentralDirDisc = BinReader.ReadInt16();
        result.EntriesOnThisDisc = BinReader.ReadInt16();
        result.EntriesInCentralDir = BinReader.ReadInt16();
        result.SizeOfCentralDir = BinReader.ReadInt32();
        result.OffsetOfCentralDir = BinReader.ReadInt32();

        result.CommentLength = BinReader.ReadInt16();
        // The comment follows the length immediately and runs to the end of the record.
        result.Comment = Encoding.UTF8.GetString(BinReader.ReadBytes(result.CommentLength), 0, result.CommentLength);
      }
      
      return result;
    }

    internal override CentralDirEntry ReadCentralDirEntry(long entryOffset)
    {
      var result = new CentralDirEntry();

      lock (BaseStream)
      {
        // The seek is skipped when the stream already sits at the requested offset.
        if (BaseStream.Position != entryOffset)
        {
          BaseStream.Seek(entryOffset, SeekOrigin.Begin);
        }

        // The fixed fields read here take 4+2+2+2+2+4+4+4+4+2+2+2+2+2+4+4 = 46 bytes, matching
        // CentralDirEntry.BaseSize.
        result.ReadedSignature = BinReader.ReadInt32();
        result.Version = BinReader.ReadInt16();
        result.VersionNeeded = BinReader.ReadInt16();
        result.Flag = BinReader.ReadInt16();
        result.CompressionMethod = (CompressionMethod) BinReader.ReadInt16();
        result.DosTime = BinReader.ReadInt32();
        result.Crc = BinReader.ReadInt32();
        result.CompressedSize = BinReader.ReadInt32();
        result.UncompressedSize = BinReader.ReadInt32();
        result.FileNameLength = BinReader.ReadInt16();
        result.ExtraFieldLength = BinReader.ReadInt16();
        result.CommentLength = BinReader.ReadInt16();
        result.DiscStartNum = BinReader.ReadInt16();
        result.InternalAttr = BinReader.ReadInt16();
        result.ExternalAttr = BinReader.ReadInt32();
        result.OffsetOfLocalHeader = BinReader.ReadInt32();
        result.FileName = Encoding.UTF8.GetString(BinReader.ReadBytes(result.FileNameLength), 0, result.FileNameLength);
        // Reading the extra field and the comment consumes exactly SizeOf bytes, so the stream
        // ends at the start of the next directory entry.
        result.ExtraField = BinReader.ReadBytes(result.ExtraFieldLength);
        result.Comment = Encoding.UTF8.GetString(BinReader.ReadBytes(result.CommentLength), 0, result.CommentLength);
      }

      return result;
    }

    internal override LocalFileHeader ReadFileHeader(long fileOffset)
    {
      var result = new LocalFileHeader();

      lock (BaseStream)
      {
        // The seek is skipped when the stream already sits at the requested offset.
        if (BaseStream.Position != fileOffset)
        {
          BaseStream.Seek(fileOffset, SeekOrigin.Begin);
        }

        // The fixed fields take 4+2+2+2+4+4+4+4+2+2 = 30 bytes, matching LocalFileHeader.BaseSize.
        result.ReadedSignature = BinReader.ReadInt32();
        result.VersionNeeded = BinReader.ReadInt16();
        result.Flag = BinReader.ReadInt16();
        result.CompressionMethod = (CompressionMethod)BinReader.ReadInt16();
        result.DosTime = BinReader.ReadInt32();
        result.Crc = BinReader.ReadInt32();
        result.CompressedSize = BinReader.ReadInt32();
        result.UncompressedSize = BinReader.ReadInt32();
        result.FileNameLength = BinReader.ReadInt16();
        result.ExtraFieldLength = BinReader.ReadInt16();
        result.FileName = Encoding.UTF8.GetString(BinReader.ReadBytes(result.FileNameLength), 0, result.FileNameLength);
        result.ExtraField = BinReader.ReadBytes(result.ExtraFieldLength);
      }
      return result;
    }
  }
}
