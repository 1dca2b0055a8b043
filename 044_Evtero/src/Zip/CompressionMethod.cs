namespace Evtero.Zip
{
  /// <summary>
  /// How a zip entry's data is stored, with the method numbers of the zip format.
  /// </summary>
  public enum CompressionMethod : short
  {
    Store = 0,
    Deflate = 8
  }
}
