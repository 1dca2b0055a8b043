/*
 * A ZipArchive that uses FastZipStrategy, so it cannot test entries.
 */
namespace Evtero.Zip
{
  public class ZipArchive : ZipArchive<FastZipStrategy>
  {
    public ZipArchive(Evtero.Utils.IStreamSource streamSource, bool caseSensitive = true)
      : base(streamSource, caseSensitive)
    {
    }
  }
}
