/*
 * Watches system settings through a content observer and writes a volume change event when the
 * music stream volume differs from the last value seen. The constructor gets the audio manager,
 * registers the observer, records the starting volume and subscribes to game pause and resume
 * events. Pause and resume switch reporting off and on through the shared enabled flag. If the
 * audio manager can't be obtained, the tracker stays uninitialized: registering does nothing and
 * the volume reads as -1. Disposing unregisters both the observer and the listener.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Analytics.SoundVolume;
using Slots.Common.Events;
using XLog;

namespace Slots.Android.Common
{
    public class AndroidAudioVolumeTracker : ContentObserver, IPlatformAudioVolumeTracker, IListener<GamePausedEvent>, IListener<GameResumedEvent>
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AndroidAudioVolumeTracker));

        private readonly IEventStream _eventStream;
        private readonly IEventAggregator _eventAggregator;

        private Activity _mainActivity;
        private AudioManager _audioManager;

        private bool _isInitialized;
        private bool _isEnabled;
        /// <summary>
        /// This is the last reported music volume, and an event is written only when the current
        /// level differs from it.
        /// </summary>
        private float _previousVolume;


        public AndroidAudioVolumeTracker(Activity mainActivity, IEventAggregator eventAggregator, IEventStream eventStream, Handler handler) : base(handler)
        {
            _mainActivity = mainActivity;

            _eventAggregator = eventAggregator;
            _eventStream = eventStream;

            Init(mainActivity);
            _eventAggregator.AddListener(this);
        }

        // Must implement the standard constructors for the Java side.
        public AndroidAudioVolumeTracker(System.IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        private void Init(Activity mainActivity)
        {
            try
            {
                _audioManager = (AudioManager)mainActivity.GetSystemService(Context.AudioService);
                if (_audioManager == null)
                {
                    return;
                }

                _isInitialized = true;
                RegisterTracker();

                _previousVolume = GetCurrentVolumeLevel();
            }
            catch (System.Exception e)
            {
                Log.Error("Audio manager init error.", e);
            }
        }

        public void RegisterTracker()
        {
            if (!_isInitialized)
            {
                return;
            }

            // The observer covers the whole system settings URI and its descendants. Any settings
            // change, not only a volume change, reaches OnChange, which then filters by comparing
            // volumes.
            _mainActivity.ContentResolver?.RegisterContentObserver(Settings.System.ContentUri, true, this);
            _isEnabled = true;
        }

        public void UnregisterTracker()
        {
            if (!_isInitialized)
            {
                return;
            }

            _isEnabled = false;
            _mainActivity.ContentResolver?.UnregisterContentObserver(this);
        }

        public float GetCurrentVolumeLevel()
        {
            // -1 means unknown. It is returned both when the tracker is uninitialized and when the
            // read throws, so callers can't tell these cases apart by the value.
            float currentLevel = -1;

            if (!_isInitialized)
            {
                return currentLevel;
            }

            try
            {
                currentLevel = _audioManager.GetStreamVolume(Stream.Music);
            }
            catch (System.Exception e)
            {
                Log.Error("Get current volume level error.", e);
            }

            return currentLevel;
        }

        public override bool DeliverSelfNotifications()
        {
            return base.DeliverSelfNotifications();
        }

        public override void OnChange(bool selfChange)
        {
            // While paused or unregistered, notifications are ignored and _previousVolume is not
            // updated. A volume change made during a pause is therefore reported on the first
            // notification after resuming.
            if (!_isEnabled)
            {
                return;
            }

            base.OnChange(selfChange);

            var volume = GetCurrentVolumeLevel();

            // Example: with a previous volume of 5 and a current volume of 7, the difference is 2,
            // so 7 is stored and reported. A settings change that leaves the volume at 5 writes
            // nothing.
            if (_previousVolume - volume != 0)
            {
                _previousVolume = volume;

                _eventStream.Write(
                    EsEvents.UserAudioVolumeChange(
                        volume));
            }
        }

        void IListener<GamePausedEvent>.Handle(GamePausedEvent message)
        {
            _isEnabled = false;
        }

        void IListener<GameResumedEvent>.Handle(GameResumedEvent message)
        {
            _isEnabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnregisterTracker();
                _eventAggregator?.RemoveListener(this);
            }
            
            base.Dispose(disposing);
        }
    }
}
