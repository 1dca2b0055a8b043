namespace Nucleus.Authorization
{
    using System;

    /// <summary>
    /// The exception that is thrown when the server returns an unsuccessful status code during the authorization
    /// operation.
    /// </summary>
    /// <seealso cref="Nucleus.Authorization.AuthorizationFailedException" />
    public class AuthorizationUnsuccessStatusCodeException : AuthorizationFailedException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationUnsuccessStatusCodeException"/> class with the
        /// specified error message.
        /// </summary>
        /// <param name="message">The message.</param>
        public AuthorizationUnsuccessStatusCodeException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationUnsuccessStatusCodeException"/> class with the
        /// specified error message and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public AuthorizationUnsuccessStatusCodeException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
