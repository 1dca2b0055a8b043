using Melretix.Metronome.Abstractions;

namespace UserService.API.Metronome.Events
{
    /// <summary>
    /// Base type for all API Call events.
    /// </summary>
    public abstract class UserServiceApiCallBase : UserServiceEventBase
    {
        /// <summary>
        /// Called service url.
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// The url is stored as given. Subclasses add whatever call arguments they report.
        /// </summary>
        protected UserServiceApiCallBase(string url)
        {
            Url = url;
        }
    }
}
