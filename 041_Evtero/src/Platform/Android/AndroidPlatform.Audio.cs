/*
 * Drives an OpenSL pulling audio device from Android audio focus and the activity lifecycle. The
 * constructor subscribes to activity state changes, routes focus callbacks through an
 * AudioFocusListener, and requests game/music audio focus. On Android O and later it uses an
 * AudioFocusRequest; earlier versions use the deprecated stream-based call. Focus loss pauses
 * playback, and focus gain resumes it only while the activity is active. Dispose unsubscribes both
 * handlers and abandons focus through the same SDK branch that requested it.
 */
using System;
using Android.Content;
using Android.Media;
using Android.OS;
using Evtero.Internal.Audio.OpenSL;
using Build = Android.OS.Build;

namespace Evtero.Platform.Android {
	/// <summary>
	/// Derives from Java.Lang.Object so Android can hold it as the native focus listener; each
	/// callback is re-raised as the C# event.
	/// </summary>
	public class AudioFocusListener : Java.Lang.Object, AudioManager.IOnAudioFocusChangeListener {
		#region Implementation of IOnAudioFocusChangeListener

		public event Action<AudioFocus> AudioFocusChanged;
		public void OnAudioFocusChange(AudioFocus focusChange) {
			AudioFocusChanged?.Invoke(focusChange);
		}

		#endregion
	}

	public class AndroidAudioDevice : OpenSlPullingAudioDevice {
		#region Constructors and Destructors

		public AndroidAudioDevice(AndroidActivity activity, AudioManager audioManager) {
			_audioManager = audioManager;
			_activity = activity;
			_activity.ActivityStateChanged += ActivityStateChanged;

			_listener = new AudioFocusListener();
			_listener.AudioFocusChanged += AudioFocusChanged;

			if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
				using (var erb = new AudioAttributes.Builder()) {
					erb.SetContentType(AudioContentType.Music);
					erb.SetUsage(AudioUsageKind.Game);

					using (var ab = new AudioFocusRequestClass.Builder(AudioFocus.Gain)) {
						ab.SetOnAudioFocusChangeListener(_listener);
						// With this set, the system delivers LossTransientCanDuck instead of
						// lowering the volume itself, and AudioFocusChanged then pauses.
						ab.SetWillPauseWhenDucked(true);
						// A delayed grant is later reported through the listener as Gain, which
						// resumes playback if the activity is active.
						ab.SetAcceptsDelayedFocusGain(true);

						using (var audioAttributes = erb.Build())
							if (audioAttributes != null) {
								ab.SetAudioAttributes(audioAttributes);
								_audioFocusRequest = ab.Build();

								if (_audioFocusRequest != null) {
									audioManager.RequestAudioFocus((AudioFocusRequestClass)_audioFocusRequest);
								}
							}
					}
				}
			} else {
#pragma warning disable 618
				_audioManager.RequestAudioFocus(_listener, Stream.Music, AudioFocus.Gain);
#pragma warning restore 618
			}
		}

		#endregion

		#region Methods

		public override void Play(IntPtr player) {
			// Play requests made while the Active bit is clear are dropped, not deferred.
			if ((_activity.ActivityState & ActivityState.Active) == ActivityState.Active) {
				base.Play(player);
			}
		}

		private void ActivityStateChanged(ActivityState state) {
			// ActiveFocused is tested as a whole mask, so all its bits must be set to resume. A
			// state missing Active pauses, and an active but unfocused state leaves playback
			// unchanged.
			if ((state & ActivityState.ActiveFocused) == ActivityState.ActiveFocused) {
				base.Resume();
			} else if ((state & ActivityState.Active) != ActivityState.Active) {
				Pause();
			}
		}

		private void AudioFocusChanged(AudioFocus focusChanged) {
			switch(focusChanged) {
				case AudioFocus.Loss:
				case AudioFocus.LossTransient:
				case AudioFocus.LossTransientCanDuck:
					Pause();
					break;
				case AudioFocus.Gain:
				case AudioFocus.GainTransient:
				case AudioFocus.GainTransientMayDuck:
					// Gain while the activity is inactive does nothing; playback resumes later
					// through ActivityStateChanged.
					if((_activity.ActivityState & ActivityState.Active) == ActivityState.Active) {
						Resume();
					}
					break;
			}
		}

		#endregion

		#region Overrides of OpenSlDevice

		protected override void Dispose(bool disposing) {
			if (disposing) {
				_activity.ActivityStateChanged -= ActivityStateChanged;
				_listener.AudioFocusChanged -= AudioFocusChanged;

				// Must mirror the constructor's SDK check so focus is abandoned through the same
				// API that requested it.
				if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
					if (_audioFocusRequest != null) {
						_audioManager.AbandonAudioFocusRequest((AudioFocusRequestClass)_audioFocusRequest);
						_audioFocusRequest.Dispose();
					}
				} else {
#pragma warning disable 618
					_audioManager.AbandonAudioFocus(_listener);
#pragma warning restore 618
				}
			}
								
			base.Dispose(disposing);
		}
		#endregion

		private readonly AndroidActivity _activity;
		private readonly AudioManager _audioManager;
		private readonly AudioFocusListener _listener;
		/// <summary>
		/// Typed as IDisposable and cast to AudioFocusRequestClass where used; it stays null before
		/// Android O.
		/// </summary>
		private readonly IDisposable _audioFocusRequest;
	}
}
