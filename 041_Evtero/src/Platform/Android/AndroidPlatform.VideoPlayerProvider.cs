/*
 * Creates ExoPlayer-backed video players when the Android version supports them, otherwise defers
 * to the default provider. GetVideoPlayer builds an adaptive track selector. It then builds the
 * player on a dedicated long-running task that prepares a Looper, signals an AutoResetEvent and
 * enters Looper.Loop, so the player lives on that looper thread. The caller blocks on the event
 * until the player exists, then wraps it in an AndroidVideoPlayer.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.OS;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Source.Dash;
using Com.Google.Android.Exoplayer2.Source.Hls;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;
using Evtero.Media;
using Evtero.Platform.Android.Video;
using Evtero.Platform.Android.Video.ExoPlayer;
using Evtero.Video;
using IDataSourceFactory = Com.Google.Android.Exoplayer2.Upstream.IDataSourceFactory;

namespace Evtero.Platform.Android {

	internal class AndroidVideoPlayerProvider : DefaultVideoPlayerProvider {
		public AndroidVideoPlayerProvider(Platform platform) {
			_platform = platform;
		}

		#region Overrides of DefaultVideoPlayerProvider

		public override Evtero.Video.IVideoPlayer GetVideoPlayer() {
			if (ExoPlayerHelper.IsCompatibleAndroidVersion()) {
				// The three durations are in milliseconds (10 s, 25 s, 25 s); 0.7 is the fraction
				// of measured bandwidth the selector relies on.
				AdaptiveTrackSelection.Factory trackSelectionFactory = new AdaptiveTrackSelection.Factory(1000 * 10, 1000 * 25, 1000 * 25, 0.7f);						
				DefaultTrackSelector trackSelector = new DefaultTrackSelector(_platform.Activity, trackSelectionFactory);
				SimpleExoPlayer exoPlayer = null;
				using (var autoEvent = new AutoResetEvent(false)) {
					Task.Factory.StartNew(() => {
						// The looper must be prepared before the player is built, so the player
						// binds to this thread instead of the caller's.
						Looper.Prepare();
						exoPlayer = new SimpleExoPlayer.Builder(_platform.Activity).SetTrackSelector(trackSelector).Build();
						autoEvent.Set();
						// Loop blocks for as long as the looper runs, which is why the task is
						// LongRunning and gets its own thread.
						Looper.Loop();
					}, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
					// exoPlayer is assigned before Set, so it is non-null once this wait returns.
					autoEvent.WaitOne();
				}

				return new AndroidVideoPlayer(platform: _platform, exoPlayer);
			} else {
				return base.GetVideoPlayer();
			}		
		}
		#endregion

		private readonly Platform _platform;
	}
}
