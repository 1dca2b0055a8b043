using Melretix.Metronome.Abstractions;

namespace UserService.API.Metronome.Events
{
    /// <summary>
    /// Base type for all other UserService events - except exceptions.
    /// Wraps standard SDK information.
    /// </summary>
    public abstract class UserServiceEventBase : IMetronomeEvent
    {
        /// <summary>
        /// Reported on every event through SdkVersion. It has to be updated by hand when the
        /// release changes, because nothing computes it.
        /// </summary>
        public const string SdkVersionValue = "21.2.1";

        /// <summary>
        /// The SDK name. (Value is non-optional.)
        /// </summary>
        public string SdkName => "UserService";

        /// <summary>
        /// Specific SDK version (of the specific platform)
        /// </summary>
        public string SdkVersion => SdkVersionValue;
    }
}
