namespace Evtero.Zlib
{
    /// <summary>
    /// zlib's compression levels, passed to the native deflate as they are: 0 stores, 1 to 9 trade
    /// speed for size, -1 is the library's default (6).
    /// </summary>
    public enum CompressionLevel
    {
        Default = -1,
        NoCompression = 0,
        BestSpeed = 1,
        BestCompression = 9
    }
}
