/*
 * Listens to ExoPlayer playback events and raises just two of them as .NET events. Player errors
 * are turned into a VideoPlayerError value and raised through OnPlayerErrorRaised, and reaching
 * the ended state while play is requested raises MediaEnded. All other player callbacks do
 * nothing.
 */
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;

using Evtero.Video;

using System;

namespace Evtero.Platform.Android.Video.ExoPlayer
{
	public class PlayerEventListener : Java.Lang.Object, IPlayerEventListener
	{
		public event Action<VideoPlayerError> OnPlayerErrorRaised;

		public event Action MediaEnded;

		public void OnIsPlayingChanged(bool isPlaying)
		{
		}

		public void OnPlaybackSuppressionReasonChanged(int playbackSuppressionReason)
		{
		}

		public void OnLoadingChanged(bool p0)
		{
		}

		public void OnPlaybackParametersChanged(PlaybackParameters p0)
		{
		}

		public void OnPlayerError(ExoPlaybackException error)
		{
			// Source and renderer errors keep their own categories, and every other ExoPlayer
			// error type is reported as Unknown.
			switch (error.Type)
			{
				case ExoPlaybackException.TypeSource:
					OnPlayerErrorRaised?.Invoke(VideoPlayerError.SourceError);
					break;
				case ExoPlaybackException.TypeRenderer:
					OnPlayerErrorRaised?.Invoke(VideoPlayerError.RendererError);
					break;
				default:
					OnPlayerErrorRaised?.Invoke(VideoPlayerError.Unknown);
					break;
			}
		}

		public void OnPlayerStateChanged(bool playWhenReady, int playbackStateInt)
		{
			// The cast only reinterprets the integer, so an ExoPlayer state missing from the enum
			// still passes the check and is simply not equal to Ended.
			ExoPlayerState playbackState = (ExoPlayerState)playbackStateInt;
			// Playback that ends while paused does not raise MediaEnded.
			if (playbackState == ExoPlayerState.Ended && playWhenReady)
			{
				MediaEnded?.Invoke();
			}
		}

		public void OnPositionDiscontinuity(int p0)
		{
		}

		public void OnRepeatModeChanged(int p0)
		{
		}

		public void OnSeekProcessed()
		{
		}

		public void OnShuffleModeEnabledChanged(bool p0)
		{
		}

		public void OnTimelineChanged(Timeline p0, int p2)
		{
		}

		public void OnTracksChanged(TrackGroupArray p0, TrackSelectionArray p1)
		{
		}
	}
}
