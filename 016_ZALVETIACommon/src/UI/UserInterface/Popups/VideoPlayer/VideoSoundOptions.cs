/*
 * Decides how a video view's sound is set. In forced mode it turns sound on in the user's settings
 * during playback and puts the earlier value back afterwards. ForceEnableSoundInUserSettings
 * records the current setting and follows later changes through SoundsEnabledChanged.
 * RestoreSoundInUserSettings, also run by Dispose, unsubscribes and writes the recorded value
 * back.
 */
using System;
using Slots.Common.DeviceInfo;

namespace ZALVETIA.Common.UI.UserInterface.Popups.VideoPlayer
{
    public class VideoSoundOptions: IDisposable
    {
        /// <summary>
        /// These shared instances carry no user settings, so calling force or restore on them does
        /// nothing.
        /// </summary>
        public static readonly VideoSoundOptions CreateWithSoundEnabled = new VideoSoundOptions(null, false, VideoSoundState.Enabled);
        public static readonly VideoSoundOptions CreateWithSoundMuted = new VideoSoundOptions(null, false, VideoSoundState.Muted);

        private readonly UserSettings _userSettings;
        private SoundsInSetting _soundsInSetting;

        private bool EnsureSoundsEnabledInUserSettings { get; }
        private bool EnableVideoSound { get; }
        private bool MuteVideoSound { get; }

        private VideoSoundOptions(UserSettings userSettings, bool ensureSoundsEnabledInUserSettings, VideoSoundState videoSoundState)
        {
            _userSettings = userSettings;
            EnsureSoundsEnabledInUserSettings = ensureSoundsEnabledInUserSettings;
            // Uses a non-short-circuit OR, so forcing sound in the settings also enables it on the
            // view.
            EnableVideoSound = videoSoundState == VideoSoundState.Enabled | ensureSoundsEnabledInUserSettings;
            MuteVideoSound = videoSoundState == VideoSoundState.Muted;
        }

        public static VideoSoundOptions CreateWithForcedSoundEnabled(UserSettings userSettings)
        {
            return new VideoSoundOptions(userSettings, true, VideoSoundState.Enabled);
        }

        /// <summary>
        /// When neither flag is set, the view's sound is left unchanged.
        /// </summary>
        public void SetVideoSound(IVideoView videoPlayer)
        {
            if (EnableVideoSound)
            {
                videoPlayer.EnableVideoSound(true);
            }
            else if (MuteVideoSound)
            {
                videoPlayer.EnableVideoSound(false);
            }
        }

        public void ForceEnableSoundInUserSettings()
        {
            if (!EnsureSoundsEnabledInUserSettings || _userSettings == null)
            {
                return;
            }

            // The pre-force value is recorded first so restoring returns to it. After subscribing,
            // later user changes replace that record.
            OnUserSettingsSoundsEnabledChanged(_userSettings.SoundsEnabled);
            _userSettings.SoundsEnabled = true;
            _userSettings.SoundsEnabledChanged += OnUserSettingsSoundsEnabledChanged;
        }

        public void RestoreSoundInUserSettings()
        {
            if (_userSettings == null)
            {
                return;
            }

            _userSettings.SoundsEnabledChanged -= OnUserSettingsSoundsEnabledChanged;

            // Writes back only when a value was recorded, then clears it, so a second call (such
            // as Dispose after an explicit restore) changes nothing.
            if (_soundsInSetting != SoundsInSetting.Unknown)
            {
                _userSettings.SoundsEnabled = _soundsInSetting == SoundsInSetting.Enabled;
                _soundsInSetting = SoundsInSetting.Unknown;
            }
        }

        private void OnUserSettingsSoundsEnabledChanged(bool enabled)
        {
            _soundsInSetting = enabled ? SoundsInSetting.Enabled : SoundsInSetting.Disabled;
        }
        
        public void Dispose()
        {
            RestoreSoundInUserSettings();
        }
    }
}
