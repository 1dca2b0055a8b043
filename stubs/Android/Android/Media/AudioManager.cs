// Stand-in for Android.Media's AudioManager and its audio focus requests, as the host keeps them:
// focus goes to the last app part that asked for it, the one that held it is told it lost it
// (for good, or for a while when the new holder asked for transient focus), and when the holder
// gives it up the one before gets it back. Stream volumes are settings of the device: a change
// is told to the observers of the system settings.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Media
{
    public enum AudioFocus
    {
        LossTransientCanDuck = -3,
        LossTransient = -2,
        Loss = -1,
        None = 0,
        Gain = 1,
        GainTransient = 2,
        GainTransientMayDuck = 3,
        GainTransientExclusive = 4,
    }

    public enum AudioFocusRequest
    {
        Failed = 0,
        Granted = 1,
        Delayed = 2,
    }

    public enum Stream
    {
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5,
    }

    public enum AudioContentType
    {
        Unknown = 0,
        Speech = 1,
        Music = 2,
        Movie = 3,
        Sonification = 4,
    }

    public enum AudioUsageKind
    {
        Unknown = 0,
        Media = 1,
        Game = 14,
    }

    [Register("android/media/AudioManager", DoNotGenerateAcw = true)]
    public class AudioManager : Java.Lang.Object
    {
        internal static readonly AudioManager Device = new AudioManager();
        readonly List<(IOnAudioFocusChangeListener listener, AudioFocus gain)> holders = new List<(IOnAudioFocusChangeListener, AudioFocus)>();
        const int MaxVolume = 15;
        readonly Dictionary<Stream, int> volumes = new Dictionary<Stream, int>();

        /// <summary>
        /// The same fixed maximum for every stream, where a device reports its own maximum per
        /// stream.
        /// </summary>
        public int GetStreamMaxVolume([GeneratedEnum] Stream streamType) => MaxVolume;

        public int GetStreamVolume([GeneratedEnum] Stream streamType)
        {
            lock (volumes)
                return volumes.TryGetValue(streamType, out var volume) ? volume : MaxVolume / 2;
        }

        public void SetStreamVolume([GeneratedEnum] Stream streamType, int index, int flags)
        {
            lock (volumes)
                volumes[streamType] = Math.Clamp(index, 0, MaxVolume);
            Android.Content.ContentResolver.Device.NotifyChange(Android.Provider.Settings.System.ContentUri, null);
        }

        [Register("android/media/AudioManager$OnAudioFocusChangeListener", DoNotGenerateAcw = true)]
        public interface IOnAudioFocusChangeListener : IJavaObject
        {
            void OnAudioFocusChange([GeneratedEnum] AudioFocus focusChange);
        }

        public AudioFocusRequest RequestAudioFocus(AudioFocusRequestClass focusRequest) => Request(focusRequest.Listener, focusRequest.FocusGain);

        public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener l, [GeneratedEnum] Stream streamType, [GeneratedEnum] AudioFocus durationHint) => Request(l, durationHint);

        public AudioFocusRequest AbandonAudioFocusRequest(AudioFocusRequestClass focusRequest) => Abandon(focusRequest.Listener);

        public AudioFocusRequest AbandonAudioFocus(IOnAudioFocusChangeListener l) => Abandon(l);

        AudioFocusRequest Request(IOnAudioFocusChangeListener listener, AudioFocus gain)
        {
            if (gain < AudioFocus.Gain)
                throw new Java.Lang.IllegalArgumentException("Invalid duration hint");
            IOnAudioFocusChangeListener loser = null;
            lock (holders) {
                holders.RemoveAll(h => h.listener == listener);
                if (holders.Count > 0)
                    loser = holders[holders.Count - 1].listener;
                holders.Add((listener, gain));
            }
            // The loser is told at once on the caller's thread, where Android delivers focus
            // changes asynchronously through a handler.
            loser?.OnAudioFocusChange(gain == AudioFocus.Gain ? AudioFocus.Loss
                : gain == AudioFocus.GainTransientMayDuck ? AudioFocus.LossTransientCanDuck : AudioFocus.LossTransient);
            // Always granted: the focus request never fails, and AcceptsDelayedFocusGain is never
            // honoured with Delayed, both of which Android can answer.
            return AudioFocusRequest.Granted;
        }

        AudioFocusRequest Abandon(IOnAudioFocusChangeListener listener)
        {
            (IOnAudioFocusChangeListener listener, AudioFocus gain) back = default;
            lock (holders) {
                var top = holders.Count > 0 && holders[holders.Count - 1].listener == listener;
                holders.RemoveAll(h => h.listener == listener);
                if (top && holders.Count > 0)
                    back = holders[holders.Count - 1];
            }
            back.listener?.OnAudioFocusChange(back.gain);
            return AudioFocusRequest.Granted;
        }
    }

    [Register("android/media/AudioAttributes", DoNotGenerateAcw = true)]
    public sealed class AudioAttributes : Java.Lang.Object
    {
        AudioAttributes() { }

        public AudioContentType ContentType { get; private set; }
        public AudioUsageKind Usage { get; private set; }

        [Register("android/media/AudioAttributes$Builder", DoNotGenerateAcw = true)]
        public class Builder : Java.Lang.Object
        {
            readonly AudioAttributes attributes = new AudioAttributes();

            public Builder SetContentType([GeneratedEnum] AudioContentType contentType)
            {
                attributes.ContentType = contentType;
                return this;
            }

            public Builder SetUsage([GeneratedEnum] AudioUsageKind usage)
            {
                attributes.Usage = usage;
                return this;
            }

            /// <summary>
            /// Build hands back the same object on every call, so later setter calls still change
            /// it, where Android's builder makes a new AudioAttributes.
            /// </summary>
            public AudioAttributes Build() => attributes;
        }
    }

    [Register("android/media/AudioFocusRequest", DoNotGenerateAcw = true)]
    public sealed class AudioFocusRequestClass : Java.Lang.Object
    {
        AudioFocusRequestClass(AudioFocus focusGain) { FocusGain = focusGain; }

        public AudioFocus FocusGain { get; }
        public AudioAttributes AudioAttributes { get; private set; }
        public bool WillPauseWhenDucked { get; private set; }
        public bool AcceptsDelayedFocusGain { get; private set; }
        internal AudioManager.IOnAudioFocusChangeListener Listener { get; private set; }

        [Register("android/media/AudioFocusRequest$Builder", DoNotGenerateAcw = true)]
        public class Builder : Java.Lang.Object
        {
            readonly AudioFocusRequestClass request;

            public Builder([GeneratedEnum] AudioFocus focusGain) { request = new AudioFocusRequestClass(focusGain); }

            public Builder SetOnAudioFocusChangeListener(AudioManager.IOnAudioFocusChangeListener listener)
            {
                request.Listener = listener;
                return this;
            }

            public Builder SetWillPauseWhenDucked(bool pauseOnDuck)
            {
                request.WillPauseWhenDucked = pauseOnDuck;
                return this;
            }

            public Builder SetAcceptsDelayedFocusGain(bool acceptsDelayedFocusGain)
            {
                request.AcceptsDelayedFocusGain = acceptsDelayedFocusGain;
                return this;
            }

            public Builder SetAudioAttributes(AudioAttributes attributes)
            {
                request.AudioAttributes = attributes;
                return this;
            }

            /// <summary>
            /// The same object comes back on every call, and nothing is checked, where Android
            /// makes a new request and throws IllegalStateException when delayed gain or pausing on
            /// duck is asked without a listener.
            /// </summary>
            public AudioFocusRequestClass Build() => request;
        }
    }
}
