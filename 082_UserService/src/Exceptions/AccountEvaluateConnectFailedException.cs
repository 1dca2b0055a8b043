/*
 * Raised when checking a connect fails. It keeps the target authenticator, puts that
 * authenticator's ToString text in the message, and wraps the API error.
 */
using System;

namespace UserService.Exceptions
{
    public class AccountEvaluateConnectFailedException : Exception
    {
        public IAuthenticator TargetUserAuthenticator { get; }

        public AccountEvaluateConnectFailedException(IAuthenticator targetUserAuthenticator, Exception innerException)
            : base($"Failed to evaluate connect. Target user {targetUserAuthenticator}", innerException)
        {
            TargetUserAuthenticator = targetUserAuthenticator;
        }
    }
}
