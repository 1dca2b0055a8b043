// Stand-in for Com.Google.Android.Exoplayer2.Upstream: data sources and their factories, the data
// spec of a read and the bandwidth meter. The default data source reads files and http(s) URLs of
// the host (through .NET's file and HTTP classes); the meter keeps the initial bitrate estimate.
using System;
using System.IO;
using System.Net.Http;
using Android.Content;
using Android.Runtime;
using Uri = Android.Net.Uri;

namespace Com.Google.Android.Exoplayer2.Upstream
{
    /// <summary>
    /// ExoPlayer's TransferListener also has initializing, start and end callbacks; this stub keeps
    /// only the bytes-transferred one.
    /// </summary>
    [Register("com/google/android/exoplayer2/upstream/TransferListener", DoNotGenerateAcw = true)]
    public interface ITransferListener : IJavaObject
    {
        void OnBytesTransferred(IDataSource source, DataSpec dataSpec, bool isNetwork, int bytesTransferred);
    }

    [Register("com/google/android/exoplayer2/upstream/DataSource", DoNotGenerateAcw = true)]
    public interface IDataSource : IJavaObject
    {
        Uri Uri { get; }
        long Open(DataSpec dataSpec);
        int Read(byte[] buffer, int offset, int readLength);
        void Close();
        void AddTransferListener(ITransferListener transferListener);
    }

    [Register("com/google/android/exoplayer2/upstream/DataSource$Factory", DoNotGenerateAcw = true)]
    public interface IDataSourceFactory : IJavaObject
    {
        IDataSource CreateDataSource();
    }

    [Register("com/google/android/exoplayer2/upstream/DataSpec", DoNotGenerateAcw = true)]
    public sealed class DataSpec : Java.Lang.Object
    {
        public DataSpec(Uri uri) : this(uri, 0, C.LengthUnset) { }

        public DataSpec(Uri uri, long position, long length)
        {
            Uri = uri;
            Position = position;
            Length = length;
        }

        public Uri Uri { get; }
        public long Position { get; }
        public long Length { get; }
    }

    [Register("com/google/android/exoplayer2/upstream/DefaultBandwidthMeter", DoNotGenerateAcw = true)]
    public sealed class DefaultBandwidthMeter : Java.Lang.Object, ITransferListener
    {
        DefaultBandwidthMeter(long initialBitrateEstimate) { BitrateEstimate = initialBitrateEstimate; }

        public long BitrateEstimate { get; }

        /// <summary>
        /// Empty, so unlike ExoPlayer's meter the transfers never move the estimate, which stays
        /// the builder's initial value.
        /// </summary>
        public void OnBytesTransferred(IDataSource source, DataSpec dataSpec, bool isNetwork, int bytesTransferred)
        {
        }

        [Register("com/google/android/exoplayer2/upstream/DefaultBandwidthMeter$Builder", DoNotGenerateAcw = true)]
        public sealed class Builder : Java.Lang.Object
        {
            long initialBitrateEstimate = 1_000_000;

            public Builder(Context context) { }

            public Builder SetInitialBitrateEstimate(long initialBitrateEstimate)
            {
                this.initialBitrateEstimate = initialBitrateEstimate;
                return this;
            }

            public DefaultBandwidthMeter Build() => new DefaultBandwidthMeter(initialBitrateEstimate);
        }
    }

    [Register("com/google/android/exoplayer2/upstream/DefaultDataSourceFactory", DoNotGenerateAcw = true)]
    public sealed class DefaultDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
        readonly string userAgent;
        readonly ITransferListener listener;

        public DefaultDataSourceFactory(Context context, string userAgent, ITransferListener listener)
        {
            this.userAgent = userAgent;
            this.listener = listener;
        }

        public IDataSource CreateDataSource()
        {
            var source = new DefaultDataSource(userAgent);
            if (listener != null)
                source.AddTransferListener(listener);
            return source;
        }
    }

    /// <summary>Reads a local file (a path or file: URI) or an http(s) URL.</summary>
    sealed class DefaultDataSource : Java.Lang.Object, IDataSource
    {
        static readonly HttpClient http = new HttpClient();
        readonly string userAgent;
        ITransferListener listener;
        DataSpec spec;
        Stream stream;
        bool network;
        long remaining;

        public DefaultDataSource(string userAgent) { this.userAgent = userAgent; }

        /// <summary>
        /// The spec is kept after Close, so this still gives the last URI, where ExoPlayer's
        /// default source gives null once closed.
        /// </summary>
        public Uri Uri => spec?.Uri;

        /// <summary>
        /// Replaces any listener set before, where ExoPlayer's sources keep every listener added.
        /// </summary>
        public void AddTransferListener(ITransferListener transferListener) => listener = transferListener;

        public long Open(DataSpec dataSpec)
        {
            spec = dataSpec;
            var scheme = dataSpec.Uri.Scheme;
            try {
                if (scheme == "http" || scheme == "https") {
                    network = true;
                    var request = new HttpRequestMessage(HttpMethod.Get, dataSpec.Uri.ToString());
                    request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                    if (dataSpec.Position > 0 || dataSpec.Length != C.LengthUnset)
                        request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(dataSpec.Position,
                            dataSpec.Length == C.LengthUnset ? null : dataSpec.Position + dataSpec.Length - 1);
                    var response = http.Send(request, HttpCompletionOption.ResponseHeadersRead);
                    if (!response.IsSuccessStatusCode)
                        throw new Java.IO.IOException("Response code: " + (int)response.StatusCode);
                    stream = response.Content.ReadAsStream();
                    remaining = dataSpec.Length != C.LengthUnset ? dataSpec.Length : response.Content.Headers.ContentLength ?? C.LengthUnset;
                } else {
                    // Any scheme but http, https and file, such as content or asset, is opened as
                    // a plain path here, where ExoPlayer's default source reads those through its
                    // own scheme-specific sources.
                    var path = scheme == "file" ? new System.Uri(dataSpec.Uri.ToString()).LocalPath : dataSpec.Uri.ToString();
                    stream = File.OpenRead(path);
                    stream.Seek(dataSpec.Position, SeekOrigin.Begin);
                    remaining = dataSpec.Length != C.LengthUnset ? dataSpec.Length : stream.Length - dataSpec.Position;
                }
            } catch (Exception e) when (e is IOException || e is HttpRequestException || e is UnauthorizedAccessException) {
                throw new Java.IO.IOException(e.Message);
            }
            return remaining;
        }

        public int Read(byte[] buffer, int offset, int readLength)
        {
            if (readLength == 0)
                return 0;
            if (remaining == 0)
                return C.ResultEndOfInput;
            var count = stream.Read(buffer, offset, remaining == C.LengthUnset ? readLength : (int)Math.Min(readLength, remaining));
            if (count == 0)
                return C.ResultEndOfInput;
            if (remaining != C.LengthUnset)
                remaining -= count;
            listener?.OnBytesTransferred(this, spec, network, count);
            return count;
        }

        public void Close()
        {
            stream?.Dispose();
            stream = null;
        }
    }
}
