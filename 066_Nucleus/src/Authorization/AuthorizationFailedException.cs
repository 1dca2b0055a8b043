namespace Nucleus.Authorization
{
    using System;

    /// <summary>
    /// An exception that is thrown when the authorization operation fails.
    /// </summary>
    public class AuthorizationFailedException : CommunicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationFailedException"/> class with the specified error
        /// message.
        /// </summary>
        /// <param name="message">The message.</param>
        public AuthorizationFailedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationFailedException"/> class with the specified error
        /// message and the exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public AuthorizationFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
