using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    /// <summary>
    /// The game's analytics events.
    /// </summary>
    public static class EsEvents
    {
        /// <summary>
        /// A video could not be played.
        /// </summary>
        public static ESEventBase VideoFail(string url, string description)
        {
            return new VideoFailEvent(url, description);
        }

        private sealed class VideoFailEvent : ESEventBase
        {
            public readonly string url;
            public readonly string description;

            public VideoFailEvent(string url, string description)
                : base("video_fail")
            {
                this.url = url;
                this.description = description;
            }
        }

        /// <summary>
        /// The install's attribution data came from AppsFlyer: the device's AppsFlyer id, the data's
        /// fields one a line, and the way it came (such as "install_sync", a deep link's result).
        /// </summary>
        public static ESEventBase AppsflyerInstallConvertionDataLoaded(string appsFlyerId, string data, string source)
        {
            return new AppsflyerInstallConvertionDataLoadedEvent(appsFlyerId, data, source);
        }

        private sealed class AppsflyerInstallConvertionDataLoadedEvent : ESEventBase
        {
            public readonly string appsflyer_id;
            public readonly string data;
            public readonly string source;

            public AppsflyerInstallConvertionDataLoadedEvent(string appsFlyerId, string data, string source)
                : base("appsflyer_install_convertion_data_loaded")
            {
                appsflyer_id = appsFlyerId;
                this.data = data;
                this.source = source;
            }
        }

        /// <summary>
        /// Input seemed stuck: the diagnostic snapshot, the top stage, the blocking action that ran
        /// and the top view of the navigation stack.
        /// </summary>
        public static ESEventBase InputTimeout(string data, string stageName, string command, string navigationStack)
        {
            return new InputTimeoutEvent(data, stageName, command, navigationStack);
        }

        private sealed class InputTimeoutEvent : ESEventBase
        {
            public readonly string data;
            public readonly string stage_name;
            public readonly string command;
            public readonly string navigation_stack;

            public InputTimeoutEvent(string data, string stageName, string command, string navigationStack)
                : base("input_timeout")
            {
                this.data = data;
                stage_name = stageName;
                this.command = command;
                navigation_stack = navigationStack;
            }
        }

        /// <summary>
        /// A strict-mode violation that the platform reported: of the process ("vm") or of a thread.
        /// </summary>
        public static ESEventBase MonitoringStrictMode(string type, string violationClass, string violation, string stackTrace)
        {
            return new MonitoringStrictModeEvent(type, violationClass, violation, stackTrace);
        }

        private sealed class MonitoringStrictModeEvent : ESEventBase
        {
            public readonly string type;
            public readonly string violation_class;
            public readonly string violation;
            public readonly string stack_trace;

            public MonitoringStrictModeEvent(string type, string violationClass, string violation, string stackTrace)
                : base("monitoring_strict_mode")
            {
                this.type = type;
                violation_class = violationClass;
                this.violation = violation;
                stack_trace = stackTrace;
            }
        }

        /// <summary>
        /// The system told the game that memory runs low (its level's name).
        /// </summary>
        public static ESEventBase LowMemory(string state)
        {
            return new LowMemoryEvent(state);
        }

        private sealed class LowMemoryEvent : ESEventBase
        {
            public readonly string state;

            public LowMemoryEvent(string state)
                : base("low_memory")
            {
                this.state = state;
            }
        }

        /// <summary>
        /// The player changed the device's media volume.
        /// </summary>
        public static ESEventBase UserAudioVolumeChange(float volume)
        {
            return new UserAudioVolumeChangeEvent(volume);
        }

        private sealed class UserAudioVolumeChangeEvent : ESEventBase
        {
            public readonly float volume;

            public UserAudioVolumeChangeEvent(float volume)
                : base("user_audio_volume_change")
            {
                this.volume = volume;
            }
        }

        /// <summary>
        /// A sign-in step on Android: the link it came from, the credential, the device's ids and
        /// the seconds since the game was reloaded and resumed, the media volume.
        /// </summary>
        public static ESEventBase LoginTrackingAndroid(string funnelId, string linkType, string url, string credentialType,
            string credentialValue, string carrier, string userAgent, string appsFlyerId, string deviceId, string advertisingId,
            string serial, string reloadElapsed, string resumeElapsed, float volume)
        {
            return new LoginTrackingAndroidEvent
            {
                funnel_id = funnelId, link_type = linkType, url = url, credential_type = credentialType,
                credential_value = credentialValue, carrier = carrier, user_agent = userAgent, appsflyer_id = appsFlyerId,
                device_id = deviceId, advertising_id = advertisingId, serial = serial, reload_elapsed = reloadElapsed,
                resume_elapsed = resumeElapsed, volume = volume
            };
        }

        private sealed class LoginTrackingAndroidEvent : ESEventBase
        {
            public string funnel_id, link_type, url, credential_type, credential_value, carrier, user_agent, appsflyer_id,
                device_id, advertising_id, serial, reload_elapsed, resume_elapsed;
            public float volume;

            public LoginTrackingAndroidEvent()
                : base("login_tracking")
            {
            }
        }
    }
}
