// Stand-in for Com.Google.Android.Exoplayer2's player: SimpleExoPlayer and what its listeners are
// given. The player lives on the looper of the thread that built it and tells its listeners there.
// The host has no media decoders: preparing reads the media through its source (Buffering), then
// the player is Ready with no known format; playing renders nothing, so the media ends at once.
// A source that fails to load is a source error, and the player goes back to Idle.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;

namespace Com.Google.Android.Exoplayer2
{
    public static class C
    {
        public const int LengthUnset = -1;
        public const int ResultEndOfInput = -1;
        public const long TimeUnset = long.MinValue + 1;
    }

    public static class Player
    {
        public const int StateIdle = 1;
        public const int StateBuffering = 2;
        public const int StateReady = 3;
        public const int StateEnded = 4;
    }

    [Register("com/google/android/exoplayer2/Format", DoNotGenerateAcw = true)]
    public sealed class Format : Java.Lang.Object
    {
        public const int NoValue = -1;
        public int Bitrate { get; } = NoValue;
        public int Width { get; } = NoValue;
        public int Height { get; } = NoValue;
    }

    [Register("com/google/android/exoplayer2/PlaybackParameters", DoNotGenerateAcw = true)]
    public sealed class PlaybackParameters : Java.Lang.Object
    {
    }

    [Register("com/google/android/exoplayer2/Timeline", DoNotGenerateAcw = true)]
    public sealed class Timeline : Java.Lang.Object
    {
    }

    [Register("com/google/android/exoplayer2/ExoPlaybackException", DoNotGenerateAcw = true)]
    public sealed class ExoPlaybackException : Java.Lang.Exception
    {
        public const int TypeSource = 0;
        public const int TypeRenderer = 1;

        ExoPlaybackException(int type, Java.Lang.Throwable cause) : base(cause) { Type = type; }

        public int Type { get; }

        public static ExoPlaybackException CreateForSource(Java.IO.IOException cause) => new ExoPlaybackException(TypeSource, cause);
    }

    [Register("com/google/android/exoplayer2/Player$EventListener", DoNotGenerateAcw = true)]
    public interface IPlayerEventListener : IJavaObject
    {
        void OnIsPlayingChanged(bool isPlaying);
        void OnLoadingChanged(bool isLoading);
        void OnPlaybackParametersChanged(PlaybackParameters playbackParameters);
        void OnPlaybackSuppressionReasonChanged(int playbackSuppressionReason);
        void OnPlayerError(ExoPlaybackException error);
        void OnPlayerStateChanged(bool playWhenReady, int playbackState);
        void OnPositionDiscontinuity(int reason);
        void OnRepeatModeChanged(int repeatMode);
        void OnSeekProcessed();
        void OnShuffleModeEnabledChanged(bool shuffleModeEnabled);
        void OnTimelineChanged(Timeline timeline, int reason);
        void OnTracksChanged(TrackGroupArray trackGroups, TrackSelectionArray trackSelections);
    }

    [Register("com/google/android/exoplayer2/SimpleExoPlayer", DoNotGenerateAcw = true)]
    public class SimpleExoPlayer : Java.Lang.Object
    {
        readonly Handler handler;
        readonly List<IPlayerEventListener> listeners = new List<IPlayerEventListener>();
        bool playWhenReady;
        long position;

        SimpleExoPlayer(Looper looper)
        {
            ApplicationLooper = looper;
            handler = new Handler(looper);
        }

        public Looper ApplicationLooper { get; }
        public int PlaybackState { get; private set; } = Player.StateIdle;
        /// <summary>
        /// Always null here, while ExoPlayer gives the format of the video being played once a
        /// video track is selected.
        /// </summary>
        public Format VideoFormat => null;
        public float Volume { get; set; } = 1f;
        public long Duration { get; private set; } = C.TimeUnset;
        public long CurrentPosition => position;

        public bool PlayWhenReady
        {
            get => playWhenReady;
            set {
                if (playWhenReady == value)
                    return;
                playWhenReady = value;
                var state = PlaybackState;
                Tell(l => l.OnPlayerStateChanged(value, state));
                if (playWhenReady && PlaybackState == Player.StateReady)
                    SetState(Player.StateEnded);
            }
        }

        public void AddListener(IPlayerEventListener listener) => listeners.Add(listener);

        /// <summary>No decoder draws into the surface on this host.</summary>
        public void SetVideoSurface(Surface surface) { }

        public void SeekTo(long positionMs)
        {
            position = Math.Max(0, Duration == C.TimeUnset ? positionMs : Math.Min(positionMs, Duration));
            if (PlaybackState == Player.StateEnded)
                SetState(Player.StateReady);
            Tell(l => l.OnSeekProcessed());
            if (playWhenReady && PlaybackState == Player.StateReady)
                SetState(Player.StateEnded);
        }

        /// <summary>Reads the source's media; it then plays as media of no length.</summary>
        public void Prepare(IMediaSource mediaSource)
        {
            position = 0;
            SetState(Player.StateBuffering);
            // The source is loaded on the calling thread, and every state is set before Prepare
            // returns, unlike ExoPlayer, which prepares on its own playback thread; only the
            // listener calls are posted to the looper. A source not derived from BaseMediaSource
            // fails this cast, while ExoPlayer takes any MediaSource.
            try {
                ((BaseMediaSource)mediaSource).Load();
            } catch (Java.IO.IOException e) {
                var error = ExoPlaybackException.CreateForSource(e);
                Tell(l => l.OnPlayerError(error));
                SetState(Player.StateIdle);
                return;
            }
            // The duration becomes 0 for every source, unlike ExoPlayer, which takes it from the
            // source's timeline.
            Duration = 0;
            SetState(Player.StateReady);
            if (playWhenReady)
                SetState(Player.StateEnded);
        }

        public void Release()
        {
            listeners.Clear();
            PlaybackState = Player.StateIdle;
        }

        void SetState(int state)
        {
            PlaybackState = state;
            var ready = playWhenReady;
            Tell(l => l.OnPlayerStateChanged(ready, state));
        }

        void Tell(Action<IPlayerEventListener> call)
        {
            foreach (var listener in listeners.ToArray())
                handler.Post(() => call(listener));
        }

        [Register("com/google/android/exoplayer2/SimpleExoPlayer$Builder", DoNotGenerateAcw = true)]
        public sealed class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }

            /// <summary>
            /// The selector is ignored here; ExoPlayer builds its player with it.
            /// </summary>
            public Builder SetTrackSelector(DefaultTrackSelector trackSelector) => this;

            /// <summary>The player is bound to the calling thread's looper, else to the main looper.</summary>
            public SimpleExoPlayer Build() => new SimpleExoPlayer(Looper.MyLooper() ?? Looper.MainLooper);
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Trackselection
{
    [Register("com/google/android/exoplayer2/trackselection/TrackSelection$Factory", DoNotGenerateAcw = true)]
    public interface ITrackSelectionFactory : IJavaObject
    {
    }

    [Register("com/google/android/exoplayer2/trackselection/AdaptiveTrackSelection", DoNotGenerateAcw = true)]
    public sealed class AdaptiveTrackSelection : Java.Lang.Object
    {
        [Register("com/google/android/exoplayer2/trackselection/AdaptiveTrackSelection$Factory", DoNotGenerateAcw = true)]
        public sealed class Factory : Java.Lang.Object, ITrackSelectionFactory
        {
            /// <summary>
            /// All four arguments are ignored in this stub; ExoPlayer's factory uses them to pick
            /// adaptive track qualities.
            /// </summary>
            public Factory(int minDurationForQualityIncreaseMs, int maxDurationForQualityDecreaseMs, int minDurationToRetainAfterDiscardMs, float bandwidthFraction) { }
        }
    }

    [Register("com/google/android/exoplayer2/trackselection/DefaultTrackSelector", DoNotGenerateAcw = true)]
    public sealed class DefaultTrackSelector : Java.Lang.Object
    {
        /// <summary>
        /// The context and factory are ignored here; ExoPlayer's selector uses them to choose
        /// tracks.
        /// </summary>
        public DefaultTrackSelector(Context context, ITrackSelectionFactory trackSelectionFactory) { }
    }

    [Register("com/google/android/exoplayer2/trackselection/TrackSelectionArray", DoNotGenerateAcw = true)]
    public sealed class TrackSelectionArray : Java.Lang.Object
    {
    }
}
