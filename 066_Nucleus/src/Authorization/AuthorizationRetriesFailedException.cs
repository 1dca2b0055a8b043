namespace Nucleus.Authorization
{
    using System;

    /// <summary>
    /// The exception that is thrown when the number of authorization attempts to the server has exceeded the
    /// allowed limit.
    /// </summary>
    public class AuthorizationRetriesFailedException : AuthorizationFailedException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationRetriesFailedException"/> class with the specified
        /// message.
        /// </summary>
        /// <param name="message">The message.</param>
        public AuthorizationRetriesFailedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationRetriesFailedException"/> class with the specified
        /// message and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public AuthorizationRetriesFailedException(string message, Exception innerException) :
             base(message, innerException)
        {
        }
    }
}
