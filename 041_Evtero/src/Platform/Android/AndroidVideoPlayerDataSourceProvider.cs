/*
 * Builds ExoPlayer media sources for video descriptions that carry a URL, when the Android version
 * supports ExoPlayer. Descriptions without a URL, or older versions, go to the default provider.
 * MediaSourceFactory parses the URL into an Android Uri and picks a data source factory by
 * protocol. It then wraps that factory in an HLS, DASH or progressive media source. Network
 * protocols use a DefaultDataSourceFactory that reports transfers to the injected bandwidth meter,
 * while asset files read through the platform's asset storage. An unhandled protocol yields a null
 * media source, which is still passed to AndroidVideoPlayerDataSource.
 */
using Android.Content;
using Android.Net;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Source.Dash;
using Com.Google.Android.Exoplayer2.Source.Hls;
using Com.Google.Android.Exoplayer2.Upstream;
using Evtero.Media;
using Evtero.Platform.Android.Video;
using Evtero.Platform.Android.Video.ExoPlayer;
using Evtero.Video;
using IDataSourceFactory = Com.Google.Android.Exoplayer2.Upstream.IDataSourceFactory;
using IMediaSource = Com.Google.Android.Exoplayer2.Source.IMediaSource;

namespace Evtero.Platform.Android {
	public class AndroidVideoPlayerDataSourceProvider : DefaultVideoPlayerDataSourceProvider {
		public AndroidVideoPlayerDataSourceProvider(Platform platform, Com.Google.Android.Exoplayer2.Upstream.DefaultBandwidthMeter bandwidthMeter) {
			_platform = platform;
			_bandwidthMeter = bandwidthMeter;
		}

		#region Overrides of DefaultVideoPlayerDataSourceProvider

		public override VideoPlayerDataSource GetDataSource(in VideoDataSourceDescription description) {
			// The URL check comes first, so Uri.Parse in CreateParameters never sees null.
			if (description.Url != null && ExoPlayerHelper.IsCompatibleAndroidVersion()) {
				return new AndroidVideoPlayerDataSource(MediaSourceFactory(description), description);
			} else {
				return base.GetDataSource(description);
			}
		}

		#endregion

		/// <summary>
		/// Returns null when CreateParameters finds no factory for the protocol, skipping media
		/// source creation.
		/// </summary>
		private IMediaSource MediaSourceFactory(in VideoDataSourceDescription sourceDescription) {
			CreateParameters(sourceDescription, _bandwidthMeter, out var nativeUri, out var sourceFactory);

			if (sourceFactory == null) {
				return null;
			} else {
				CreateMediaSource(sourceDescription.Protocol, nativeUri, sourceFactory, out var mediaSource);
				return mediaSource;
			}
		}

		/// <summary>
		/// The meter is taken as ITransferListener because that is the role
		/// DefaultDataSourceFactory gives it.
		/// </summary>
		private void CreateParameters(in VideoDataSourceDescription description, ITransferListener bandwidthMeter, out Uri nativeUri, out IDataSourceFactory sourceFactory){
			nativeUri = Uri.Parse(description.Url);
			switch (description.Protocol) {
				case VideoSourceProtocol.Hls:
				case VideoSourceProtocol.Dash:
				case VideoSourceProtocol.Uri:
					// Hls, Dash and Uri share this factory. The string is the user agent, and the
					// listener sees every transfer, so adaptive track selection can use measured
					// bandwidth.
					sourceFactory = new DefaultDataSourceFactory(_platform.Activity, "AndroidVideoPlayerDataSource", bandwidthMeter);
					break;
				case VideoSourceProtocol.AssetFile:
					// Asset files are read from the package's asset storage rather than over the
					// network.
					sourceFactory = new ExoPlayerAssetDataSourceFactory(_platform.FileSystem.AssetStorage);
					break;
				default:
					sourceFactory = null;
					break;
			}
		}

		/// <summary>
		/// The cases must match those in CreateParameters. Uri and AssetFile differ only in their
		/// data factory and both become progressive sources.
		/// </summary>
		private static void CreateMediaSource(VideoSourceProtocol protocol, Uri nativeUri, IDataSourceFactory sourceFactory, out IMediaSource mediaSource) {
			switch (protocol) {
				case VideoSourceProtocol.Hls:
					CreateHlsSource(nativeUri, sourceFactory, out mediaSource);
					break;
				case VideoSourceProtocol.Dash:
					CreateDashSource(nativeUri, sourceFactory, out mediaSource);
					break;
				case VideoSourceProtocol.Uri:
				case VideoSourceProtocol.AssetFile:
					CreateFileSource(nativeUri, sourceFactory, out mediaSource);
					break;
				default:
					mediaSource = null;
					break;
			}
		}

		private static void CreateHlsSource(Uri nativeUrl, IDataSourceFactory sourceFactory,
			out IMediaSource mediaSource) {
			// Wraps the plain factory so HLS playlists and segments both load through it.
			DefaultHlsDataSourceFactory hlsDataSourceFactory =
				new DefaultHlsDataSourceFactory(sourceFactory);
			HlsMediaSource.Factory mediaFactory = new HlsMediaSource.Factory(hlsDataSourceFactory);
			mediaSource = mediaFactory.CreateMediaSource(nativeUrl);
		}

		private static void CreateDashSource(Uri nativeUrl, IDataSourceFactory sourceFactory,
			out IMediaSource mediaSource) {
			// The chunk source loads media segments, and the same sourceFactory, passed again
			// below, loads the manifest.
			DefaultDashChunkSource.Factory factory = new DefaultDashChunkSource.Factory(sourceFactory);
			DashMediaSource.Factory mediaFactory = new DashMediaSource.Factory(factory, sourceFactory);
			mediaSource = mediaFactory.CreateMediaSource(nativeUrl);
		}

		private static void CreateFileSource(Uri nativeUrl, IDataSourceFactory sourceFactory,
			out IMediaSource mediaSource) {
			// Progressive sources play a single media file rather than a segmented stream.
			Com.Google.Android.Exoplayer2.Source.ProgressiveMediaSource.Factory mediaFactory =
				new Com.Google.Android.Exoplayer2.Source.ProgressiveMediaSource.Factory(sourceFactory);
			mediaSource = mediaFactory.CreateMediaSource(nativeUrl);
		}

		private readonly Platform _platform;
		private readonly Com.Google.Android.Exoplayer2.Upstream.DefaultBandwidthMeter _bandwidthMeter;
	}
}
