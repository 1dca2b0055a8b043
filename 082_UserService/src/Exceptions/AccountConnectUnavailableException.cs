/*
 * Raised when two accounts can't be connected. It keeps the target authenticator, puts that
 * authenticator's ToString text in the message, and wraps the API error.
 */
using System;

namespace UserService.Exceptions
{
    public class AccountConnectUnavailableException : Exception
    {
        public IAuthenticator TargetUserAuthenticator { get; }

        public AccountConnectUnavailableException(IAuthenticator targetUserAuthenticator, Exception innerException)
            : base($"Connect unavailable for specified accounts pair. Target user {targetUserAuthenticator}", innerException)
        {
            TargetUserAuthenticator = targetUserAuthenticator;
        }
    }
}
