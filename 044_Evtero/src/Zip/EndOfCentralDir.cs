/*
 * The end-of-central-directory record. OffsetOfFile is the position where the reader found the
 * record in the stream, whereas OffsetOfCentralDir is the value stored inside the record.
 */
namespace Evtero.Zip
{
  internal class  EndOfCentralDir
  {
    public static int Signature { get { return 0x06054b50; } }

    public static int BaseSize
    {
      get { return 22; }
    }
    
    public int NumOfThisDisc { get; set; }

    public int StartCentralDirDisc { get; set; }

    public int EntriesOnThisDisc { get; set; }

    public int EntriesInCentralDir { get; set; }

    public int SizeOfCentralDir { get; set; }

    public int OffsetOfCentralDir { get; set; }

    public long OffsetOfFile { get; set; }

    public int CommentLength { get; set; }

    public string Comment { get; set; }

    /// <summary>
    /// The record is 22 fixed bytes plus its trailing comment.
    /// </summary>
    public int SizeOf => BaseSize + CommentLength;
  }
}
