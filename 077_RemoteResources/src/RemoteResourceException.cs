/*
 * Exception types for remote resource failures: a base that carries a message and, optionally, the
 * exception that caused it. Two subclasses let callers catch mismatched data or low disk space
 * apart from other failures.
 */
using System;

namespace RemoteResources
{
    public class RemoteResourceException : Exception
    {
        public RemoteResourceException(string message) : base(message)
        {
        }

        public RemoteResourceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The downloaded data does not match what was expected.
    /// </summary>
    public class RemoteResourceInvalidException : RemoteResourceException
    {
        public RemoteResourceInvalidException(string message) : base(message)
        {
        }
    }

    public class RemoteResourceLowDiskSpaceException : RemoteResourceException
    {
        /// <summary>
        /// This is the only constructor, so a low disk space error always wraps the exception that
        /// revealed it.
        /// </summary>
        public RemoteResourceLowDiskSpaceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
