// Stand-in for Okio's sources as OkHttp's callers use them: a source is a .NET stream, an
// inflater source decompresses the stream under it, and Buffer wraps a source for reading.
using System.IO;
using System.IO.Compression;
using Android.Runtime;

namespace Square.OkIO
{
    public interface ISource : IJavaObject { }
    public interface IBufferedSource : ISource { }

    interface IStreamSource
    {
        Stream Stream { get; }
    }

    class StreamSource : Java.Lang.Object, IBufferedSource, IStreamSource
    {
        internal StreamSource(Stream stream) { Stream = stream; }
        public Stream Stream { get; }
    }

    [Register("okio/InflaterSource", DoNotGenerateAcw = true)]
    public sealed class InflaterSource : Java.Lang.Object, ISource, IStreamSource
    {
        public InflaterSource(ISource source, Java.Util.Zip.Inflater inflater)
        {
            var compressed = ((IStreamSource)source).Stream;
            Stream = inflater.Nowrap
                ? new DeflateStream(compressed, CompressionMode.Decompress)
                : new ZLibStream(compressed, CompressionMode.Decompress);
        }

        Stream IStreamSource.Stream => Stream;
        internal Stream Stream { get; }
    }

    [Register("okio/Okio", DoNotGenerateAcw = true)]
    public static class OkIO
    {
        public static IBufferedSource Buffer(ISource source) => source as IBufferedSource ?? new StreamSource(((IStreamSource)source).Stream);
    }
}
