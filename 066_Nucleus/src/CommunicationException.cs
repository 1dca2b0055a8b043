using System;

namespace Nucleus
{
    /// <summary>
    /// The generic exception that is thrown when communications fail.
    /// You will usually get more specific exceptions, inheriting from this.
    /// </summary>
    public abstract class CommunicationException : Exception
    {
        /// <summary>
        /// Derived exceptions must pass a message, since no parameterless constructor exists.
        /// </summary>
        protected CommunicationException(string message) : base(message) { }
        protected CommunicationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
