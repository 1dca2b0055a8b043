/*
 * Plays video through an ExoPlayer instance and exposes each decoded frame as an external texture.
 * Most player calls are posted to a Handler on the player's application looper so they run on that
 * thread; the PlaybackPosition getter and Dispose wait for their posted work to finish. Frames
 * reach the renderer through AndroidVideoTextureManager, whose Surface is handed to the player and
 * rebuilt whenever FrameBounds changes size. Leaving the active activity state pauses the player,
 * and regaining focus restores the PlayWhenReady value it had before.
 */
using System;
using Android.OS;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Evtero.Platform.Android.Video.ExoPlayer;
using Evtero.Utils;
using Evtero.Video;
using Object = Java.Lang.Object;
using ActivityState = Evtero.Platform.Android.ActivityState;

namespace Evtero.Platform.Android.Video {
	public class AndroidVideoPlayer : AbstractVideoPlayer {
		private readonly AndroidActivity _activity;
		private readonly Com.Google.Android.Exoplayer2.SimpleExoPlayer _player;
		private readonly VideoPlayerFrame _frame;
		private readonly AndroidVideoTextureManager _textureManager;
		private readonly PlayerEventListener _playerEventListener;
		private readonly Handler _handler;
		private AndroidVideoPlayerDataSource _dataSource;
		private MediaSourceListener _mediaSourceEventListener;
		/// <summary>
		/// PlayWhenReady as it was when the activity paused playback; _pausedByActivity marks that
		/// pause so only pauses caused by the activity are undone on focus.
		/// </summary>
		private bool _playerState;
		private bool _pausedByActivity;

		public AndroidVideoPlayer(Platform platform, SimpleExoPlayer player) {
			_player = player;
			_playerEventListener = new PlayerEventListener();
			_handler = new Handler(_player.ApplicationLooper);
			// The listener is attached on the looper thread like the other player calls.
			_handler.Post(() => _player.AddListener(_playerEventListener));
			_frame = new VideoPlayerFrame();
			_textureManager = new AndroidVideoTextureManager(platform.GraphicsDevice);
			_activity = platform.Activity;
			_activity.ActivityStateChanged += ActivityStateChanged;
		}

		private void ActivityStateChanged(ActivityState state) {
			// A state holding every ActiveFocused bit resumes; a state with no Active bit pauses;
			// any other state changes nothing.
			if ((state & ActivityState.ActiveFocused) == ActivityState.ActiveFocused) {
				_handler.Post(() => {
					if (_pausedByActivity) {
						_player.PlayWhenReady = _playerState;
						_pausedByActivity = false;
					}
				});
				return;
			}
			if ((state & ActivityState.Active) == 0) {
				_handler.Post(() => {
					// The value is captured on the looper thread before forcing false, so a user
					// who had paused stays paused after focus returns, while a playing video
					// resumes.
					_playerState = _player.PlayWhenReady;
					_pausedByActivity = true;
					_player.PlayWhenReady = false;
				});
			}
		}

		public override VideoFrameFormat FrameFormat => VideoFrameFormat.ExternalRgb;

		/// <summary>
		/// Prefers the video format bitrate; if it is 0 or negative, falls back to the media source
		/// listener's track format; negative results become 0, and no video format gives 0. For
		/// example, a format bitrate of -1 with a track bitrate of 800000 gives 800000, and with no
		/// track format gives 0.
		/// </summary>
		public override int IncomingBitrate {
			get {
				var format = _player.VideoFormat;
				var bitrate = 0;
				if (format != null) {
					bitrate = format.Bitrate;
					if (bitrate <= 0) {
						var trackFormat = _mediaSourceEventListener.TrackFormat;
						if ( trackFormat != null ) {
							bitrate = trackFormat.Bitrate;
						}
					}
					if (bitrate < 0) {
						bitrate = 0;
					}
				}
				return bitrate;
			}
		}

		public override Size IncomingResolution {
			get {
				var size = Size.Empty;
				var format = _player.VideoFormat;
				if (format != null) {
					size.Width = format.Width;
					size.Height = format.Height;
				}
				return size;
			}
		}

		public override float Volume {
			get => _player.Volume;
			// The setter clamps to the 0 to 1 range on the looper thread; the getter reads the
			// player directly.
			set =>
				_handler.Post(
					() => _player.Volume = MathHelper.Clamp(value, 0f, 1f)
				);
		}

		public override long PlaybackPosition {
			get {
				var pos = 0L;
				// The caller waits on the runnable after posting it, so this getter blocks until
				// the looper thread has read the position.
				using ( var action = new ActionRunnable(() => pos = _player.CurrentPosition) ) {
					_handler.Post(action);
					action.WaitOne();
				}
				return pos;
			}
			set =>
				_handler.Post(() => _player.SeekTo(MathHelper.Clamp(value, 0L, _player.Duration)));
		}

		public override long Duration => _player.Duration;

		protected override bool OnUpdateDataSource(VideoPlayerDataSource playerDataSource) {			
			// Only an Android data source with a payload is accepted; anything else returns false
			// and leaves the current source playing.
			if (playerDataSource is AndroidVideoPlayerDataSource dataSource && dataSource.HasPayload) {
				Pause();
				_mediaSourceEventListener = new MediaSourceListener();
				dataSource.MediaSource.AddEventListener(_handler, _mediaSourceEventListener);
				global::Android.Views.Surface surface = null;
				// A new Surface is built on the calling thread only if the bounds size changed;
				// the posted work sets it before Prepare so the player renders to the right
				// surface.
				if (_textureManager.IsSizeUpdateRequired(FrameBounds)) {
					surface = _textureManager.ChangeResolution(FrameBounds);
				}
				_handler.Post( () => {
					if (surface != null) {
						_player.SetVideoSurface(surface);
					}
					_player.Prepare(dataSource.MediaSource);
				});
				// The previous source is disposed only after the new one is queued for
				// preparation.
				_dataSource?.Dispose();
				_dataSource = dataSource;
				return true;
			}
			return false;
		}

		public override void Play() {
			_handler.Post( () => {
				// Playback that has ended restarts from position 0.
				if (_player.PlaybackState == Com.Google.Android.Exoplayer2.Player.StateEnded) {
					_player.SeekTo(MathHelper.Clamp(0L, 0L, _player.Duration));
				}
				_player.PlayWhenReady = true;
			});
		}

		public override void Pause() {
			_handler.Post( () => {
				_player.PlayWhenReady = false;
			});
		}

		public override VideoPlayerFrame GetFrame() {
			// No frame exists until a data source has been accepted.
			if (_dataSource == null) {
				return null;
			}
			_frame.Bounds = FrameBounds;
			var size = IncomingResolution;
			// A zero resolution is ignored, so the frame keeps the last known one.
			if ( !Size.IsValueZero(ref size) ) {
				_frame.Resolution = size;
			}
			if (_textureManager.IsSizeUpdateRequired(FrameBounds)) {
				var surface = _textureManager.ChangeResolution(FrameBounds);
				_handler.Post( () => {
					_player.SetVideoSurface(surface);
				});
			}
			// GetTexture latches any pending decoded frame, and the source rectangle is sized to
			// the whole texture.
			_frame.FrameTexture = _textureManager.GetTexture();
			if ( _frame.FrameTexture != null ) {
				_frame.SourceRect.Width = _frame.FrameTexture.Width;
				_frame.SourceRect.Height = _frame.FrameTexture.Height;
			}
			return _frame;
		}

		protected override void OnInitialize() {
			_textureManager.FrameAvailable += DoFrameAvailable;
			_playerEventListener.OnPlayerErrorRaised += DoMediaFailed;
			_playerEventListener.MediaEnded += DoMediaEnded;
		}

		/// <summary>
		/// Stops playback, releases the surface chain and unhooks the events wired in OnInitialize,
		/// leaving the frame without a texture.
		/// </summary>
		protected override void OnDeinitialize() {
			_handler.Post( () => {
				_player.PlayWhenReady = false;
			});
			_textureManager.Reset();
			_frame.FrameTexture = null;
			_textureManager.FrameAvailable -= DoFrameAvailable;
			_playerEventListener.OnPlayerErrorRaised -= DoMediaFailed;
			_playerEventListener.MediaEnded -= DoMediaEnded;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				_activity.ActivityStateChanged -= ActivityStateChanged;
				// The player is released on its own thread and the caller waits for it before the
				// texture, handler and looper are torn down.
				using ( var action = new ActionRunnable( () => _player.Release() ) ) {
					_handler.Post(action);
					action.WaitOne();
				}
				_textureManager.Dispose();
				_handler.Dispose();
				_player.ApplicationLooper.Quit();
				_player.Dispose();
				_dataSource?.Dispose();
				_frame.FrameTexture = null;
			}
		}
	}
}
