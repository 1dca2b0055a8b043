namespace Slots.Common.Authentication
{
    /// <summary>
    /// The user signed in anew: the session the server gave.
    /// </summary>
    public class AuthenticationSessionChangedEvent
    {
        public AuthenticationSessionChangedEvent(SessionInfo sessionInfo)
        {
            SessionInfo = sessionInfo;
        }

        public SessionInfo SessionInfo { get; }
    }
}
