// Stand-in for Com.Google.Android.Exoplayer2.Source (and its Hls and Dash parts): media sources
// made by their factories from a URI and a data source factory. Preparing a source reads its
// media (the file, or the HLS/DASH manifest) through a data source, and tells the event listeners
// added with their handlers that the load started and completed, or failed.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;
using Com.Google.Android.Exoplayer2.Upstream;
using Uri = Android.Net.Uri;

namespace Com.Google.Android.Exoplayer2.Source
{
    /// <summary>
    /// ExoPlayer's MediaSource also declares its prepare, period and release methods; this stub
    /// keeps only AddEventListener, and its sources are read through their internal Load instead.
    /// </summary>
    [Register("com/google/android/exoplayer2/source/MediaSource", DoNotGenerateAcw = true)]
    public interface IMediaSource : IJavaObject
    {
        void AddEventListener(Handler handler, IMediaSourceEventListener eventListener);
    }

    [Register("com/google/android/exoplayer2/source/MediaSource$MediaPeriodId", DoNotGenerateAcw = true)]
    public class MediaSourceMediaPeriodId : Java.Lang.Object
    {
        public MediaSourceMediaPeriodId(Java.Lang.Object periodUid) { PeriodUid = periodUid; }
        public Java.Lang.Object PeriodUid { get; }
    }

    /// <summary>
    /// ExoPlayer's LoadEventInfo also carries the load's task id, URI, response headers and
    /// timings; this stub keeps only the data spec and the bytes loaded.
    /// </summary>
    [Register("com/google/android/exoplayer2/source/MediaSourceEventListener$LoadEventInfo", DoNotGenerateAcw = true)]
    public class MediaSourceEventListenerLoadEventInfo : Java.Lang.Object
    {
        public MediaSourceEventListenerLoadEventInfo(DataSpec dataSpec, long bytesLoaded)
        {
            DataSpec = dataSpec;
            BytesLoaded = bytesLoaded;
        }

        public DataSpec DataSpec { get; }
        public long BytesLoaded { get; }
    }

    /// <summary>
    /// ExoPlayer's MediaLoadData also carries the data type, track type and media times; this stub
    /// keeps only the track format.
    /// </summary>
    [Register("com/google/android/exoplayer2/source/MediaSourceEventListener$MediaLoadData", DoNotGenerateAcw = true)]
    public class MediaSourceEventListenerMediaLoadData : Java.Lang.Object
    {
        public MediaSourceEventListenerMediaLoadData(Format trackFormat) { TrackFormat = trackFormat; }
        /// <summary>The format of the track loaded, null when it is not known (no decoder read it).</summary>
        public Format TrackFormat { get; }
    }

    [Register("com/google/android/exoplayer2/source/MediaSourceEventListener", DoNotGenerateAcw = true)]
    public interface IMediaSourceEventListener : IJavaObject
    {
        void OnDownstreamFormatChanged(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId, MediaSourceEventListenerMediaLoadData mediaLoadData);
        void OnLoadCanceled(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId, MediaSourceEventListenerLoadEventInfo loadEventInfo, MediaSourceEventListenerMediaLoadData mediaLoadData);
        void OnLoadCompleted(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId, MediaSourceEventListenerLoadEventInfo loadEventInfo, MediaSourceEventListenerMediaLoadData mediaLoadData);
        void OnLoadError(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId, MediaSourceEventListenerLoadEventInfo loadEventInfo, MediaSourceEventListenerMediaLoadData mediaLoadData, Java.IO.IOException error, bool wasCanceled);
        void OnLoadStarted(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId, MediaSourceEventListenerLoadEventInfo loadEventInfo, MediaSourceEventListenerMediaLoadData mediaLoadData);
        void OnMediaPeriodCreated(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId);
        void OnMediaPeriodReleased(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId);
        void OnReadingStarted(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId);
        void OnUpstreamDiscarded(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId, MediaSourceEventListenerMediaLoadData mediaLoadData);
    }

    /// <summary>
    /// Empty in this stub, where ExoPlayer's TrackGroupArray holds the track groups with their
    /// count and an indexer.
    /// </summary>
    [Register("com/google/android/exoplayer2/source/TrackGroupArray", DoNotGenerateAcw = true)]
    public sealed class TrackGroupArray : Java.Lang.Object
    {
    }

    /// <summary>A source whose media is read from one URI through a data source.</summary>
    public abstract class BaseMediaSource : Java.Lang.Object, IMediaSource
    {
        readonly Uri uri;
        readonly IDataSourceFactory dataSourceFactory;
        readonly List<(Handler handler, IMediaSourceEventListener listener)> listeners = new List<(Handler, IMediaSourceEventListener)>();

        private protected BaseMediaSource(Uri uri, IDataSourceFactory dataSourceFactory)
        {
            this.uri = uri;
            this.dataSourceFactory = dataSourceFactory;
        }

        public void AddEventListener(Handler handler, IMediaSourceEventListener eventListener)
        {
            lock (listeners)
                listeners.Add((handler, eventListener));
        }

        /// <summary>Reads the media to its end; an IOException is told to the listeners and thrown on.</summary>
        internal long Load()
        {
            var spec = new DataSpec(uri);
            var period = new MediaSourceMediaPeriodId(uri.ToString());
            var data = new MediaSourceEventListenerMediaLoadData(null);
            Tell(l => l.OnLoadStarted(0, period, new MediaSourceEventListenerLoadEventInfo(spec, 0), data));
            var source = dataSourceFactory.CreateDataSource();
            long loaded = 0;
            try {
                source.Open(spec);
                var buffer = new byte[16384];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) != C.ResultEndOfInput)
                    loaded += read;
            } catch (Java.IO.IOException e) {
                var info = new MediaSourceEventListenerLoadEventInfo(spec, loaded);
                Tell(l => l.OnLoadError(0, period, info, data, e, false));
                throw;
            } finally {
                source.Close();
            }
            var done = new MediaSourceEventListenerLoadEventInfo(spec, loaded);
            Tell(l => l.OnLoadCompleted(0, period, done, data));
            return loaded;
        }

        void Tell(Action<IMediaSourceEventListener> call)
        {
            lock (listeners)
                foreach (var (handler, listener) in listeners)
                    handler.Post(() => call(listener));
        }
    }

    [Register("com/google/android/exoplayer2/source/ProgressiveMediaSource", DoNotGenerateAcw = true)]
    public sealed class ProgressiveMediaSource : BaseMediaSource
    {
        ProgressiveMediaSource(Uri uri, IDataSourceFactory dataSourceFactory) : base(uri, dataSourceFactory) { }

        [Register("com/google/android/exoplayer2/source/ProgressiveMediaSource$Factory", DoNotGenerateAcw = true)]
        public sealed class Factory : Java.Lang.Object
        {
            readonly IDataSourceFactory dataSourceFactory;
            public Factory(IDataSourceFactory dataSourceFactory) { this.dataSourceFactory = dataSourceFactory; }
            public ProgressiveMediaSource CreateMediaSource(Uri uri) => new ProgressiveMediaSource(uri, dataSourceFactory);
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Source.Hls
{
    [Register("com/google/android/exoplayer2/source/hls/HlsDataSourceFactory", DoNotGenerateAcw = true)]
    public interface IHlsDataSourceFactory : IJavaObject
    {
        IDataSource CreateDataSource(int dataType);
    }

    [Register("com/google/android/exoplayer2/source/hls/DefaultHlsDataSourceFactory", DoNotGenerateAcw = true)]
    public sealed class DefaultHlsDataSourceFactory : Java.Lang.Object, IHlsDataSourceFactory
    {
        internal readonly IDataSourceFactory DataSourceFactory;
        public DefaultHlsDataSourceFactory(IDataSourceFactory dataSourceFactory) { DataSourceFactory = dataSourceFactory; }
        public IDataSource CreateDataSource(int dataType) => DataSourceFactory.CreateDataSource();
    }

    [Register("com/google/android/exoplayer2/source/hls/HlsMediaSource", DoNotGenerateAcw = true)]
    public sealed class HlsMediaSource : BaseMediaSource
    {
        HlsMediaSource(Uri uri, IDataSourceFactory dataSourceFactory) : base(uri, dataSourceFactory) { }

        [Register("com/google/android/exoplayer2/source/hls/HlsMediaSource$Factory", DoNotGenerateAcw = true)]
        public sealed class Factory : Java.Lang.Object
        {
            readonly IHlsDataSourceFactory hlsDataSourceFactory;
            public Factory(IHlsDataSourceFactory hlsDataSourceFactory) { this.hlsDataSourceFactory = hlsDataSourceFactory; }

            /// <summary>The source reads the playlist through a data source of the HLS factory.</summary>
            public HlsMediaSource CreateMediaSource(Uri uri) => new HlsMediaSource(uri, new PlaylistSourceFactory(hlsDataSourceFactory));
        }

        /// <summary>
        /// Only the playlist is read, under the manifest data type; unlike ExoPlayer's HLS source,
        /// none of the media segments it lists is fetched.
        /// </summary>
        sealed class PlaylistSourceFactory : Java.Lang.Object, IDataSourceFactory
        {
            const int DataTypeManifest = 4;
            readonly IHlsDataSourceFactory factory;
            public PlaylistSourceFactory(IHlsDataSourceFactory factory) { this.factory = factory; }
            public IDataSource CreateDataSource() => factory.CreateDataSource(DataTypeManifest);
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Source.Dash
{
    [Register("com/google/android/exoplayer2/source/dash/DashChunkSource$Factory", DoNotGenerateAcw = true)]
    public interface IDashChunkSourceFactory : IJavaObject
    {
    }

    [Register("com/google/android/exoplayer2/source/dash/DefaultDashChunkSource", DoNotGenerateAcw = true)]
    public sealed class DefaultDashChunkSource : Java.Lang.Object
    {
        [Register("com/google/android/exoplayer2/source/dash/DefaultDashChunkSource$Factory", DoNotGenerateAcw = true)]
        public sealed class Factory : Java.Lang.Object, IDashChunkSourceFactory
        {
            /// <summary>
            /// The data source factory is dropped: ExoPlayer's chunk source reads the DASH segments
            /// through it, while this stub reads no segment.
            /// </summary>
            public Factory(IDataSourceFactory dataSourceFactory) { }
        }
    }

    [Register("com/google/android/exoplayer2/source/dash/DashMediaSource", DoNotGenerateAcw = true)]
    public sealed class DashMediaSource : BaseMediaSource
    {
        DashMediaSource(Uri uri, IDataSourceFactory manifestDataSourceFactory) : base(uri, manifestDataSourceFactory) { }

        [Register("com/google/android/exoplayer2/source/dash/DashMediaSource$Factory", DoNotGenerateAcw = true)]
        public sealed class Factory : Java.Lang.Object
        {
            readonly IDataSourceFactory manifestDataSourceFactory;

            /// <summary>
            /// The chunk source factory is not kept, so only the manifest is read; ExoPlayer's DASH
            /// source loads the media segments through it.
            /// </summary>
            public Factory(IDashChunkSourceFactory chunkSourceFactory, IDataSourceFactory manifestDataSourceFactory)
            {
                this.manifestDataSourceFactory = manifestDataSourceFactory;
            }

            /// <summary>The source reads the manifest through the manifest's data source.</summary>
            public DashMediaSource CreateMediaSource(Uri uri) => new DashMediaSource(uri, manifestDataSourceFactory);
        }
    }
}
