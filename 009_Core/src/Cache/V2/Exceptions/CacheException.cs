using System;

namespace Core.Cache.V2.Exceptions
{
    /// <summary>
    /// A cache entry could not be written.
    /// </summary>
    public class CacheException : Exception
    {
        public CacheException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
