/*
 * Builds one Android login tracking event and writes it to the event stream. The event combines
 * the authentication state's credential, the funnel, link type and URL, and the carrier, user
 * agent and timing values from the shared base params. It also carries device identifiers, the
 * build serial and the current volume.
 */
using System.Globalization;
using Android.OS;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Analytics.SoundVolume;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.Model;
using Slots.Common.DeviceInfo;

namespace Slots.Android.Common
{
    public class AndroidLoginTracking : IPlatformLoginTracking
    {
        private readonly IEventStream _eventStream;
        private readonly LoginTrackingBaseParams _loginTrackingBaseParams;
        private readonly ILantavexDeviceInfo _deviceInfo;
        private readonly IPlatformAudioVolumeTracker _audioTracker;

        public AndroidLoginTracking(IEventStream eventStream, LoginTrackingBaseParams loginTrackingBaseParams,
            ILantavexDeviceInfo deviceInfo, IPlatformAudioVolumeTracker audioTracker)
        {
            _eventStream = eventStream;
            _loginTrackingBaseParams = loginTrackingBaseParams;
            _deviceInfo = deviceInfo;
            _audioTracker = audioTracker;
        }

        public void LoginTracking(AuthenticationState state, string funnelId, string linkType, string url)
        {
            // The base params object derives the credential type and value from the state, and
            // both go into the event.
            var credentialsType = _loginTrackingBaseParams.GetCredentialParams(state);

            // The elapsed values are formatted with the invariant culture, so the separators don't
            // change with the device locale. The volume is whatever the injected tracker returns.
            var loginStartEvent = EsEvents.LoginTrackingAndroid(
                funnelId,
                linkType,
                url,
                credentialsType.CredentialType,
                credentialsType.CredentialValue,
                _loginTrackingBaseParams.Carrier,
                _loginTrackingBaseParams.UserAgent,
                _loginTrackingBaseParams.AppFlyerId,
                _deviceInfo.DeviceUniqueIdentifier,
                _deviceInfo.GetAdvertisingId(),
                Build.Serial,
                _loginTrackingBaseParams.ReloadElapsed.ToString(CultureInfo.InvariantCulture),
                _loginTrackingBaseParams.ResumeElapsed.ToString(CultureInfo.InvariantCulture),
                _audioTracker.GetCurrentVolumeLevel());
            
            _eventStream.Write(loginStartEvent);
        }
    }
}
